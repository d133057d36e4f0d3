/*
 * Fills a product card's text and image from either a cross-platform in-app product or a Google
 * product template, after the base class has set itself up. Any widget left unassigned in the
 * Inspector is skipped.
 */
using UnityEngine;
using UnityEngine.UI;
using UnionAssets.FLE;

public class BillingItem : BaseBillingItem
{
	[SerializeField] private Text nameText;
	[SerializeField] private Text priceText;
	[SerializeField] private Text description;
	[SerializeField] private Image itemImage;

	public override void InitProduct(UM_InAppProduct product)
	{
		base.InitProduct(product);

		if (description)
		{
			description.text = product.Description;
		}

		if (nameText)
		{
			nameText.text = product.DisplayName;
		}

		if (priceText)
		{
			priceText.text = product.LocalizedPrice;
		}

		if (itemImage)
		{
			itemImage.sprite = product.Texture.ToSprite();
		}
	}

	public override void InitProduct(GoogleProductTemplate gpt, Sprite sprite = null)
	{
		base.InitProduct(gpt,sprite);

		if (description)
		{
			description.text = gpt.Description;
		}

		if (nameText)
		{
			nameText.text = gpt.Title;
		}

		if (priceText)
		{
			priceText.text = gpt.LocalizedPrice;
		}

		if (itemImage)
		{
			// The sprite comes from the caller, so it is set to null when none is passed; the
			// other overload converts the product texture instead.
			itemImage.sprite = sprite;
		}
	}
}
