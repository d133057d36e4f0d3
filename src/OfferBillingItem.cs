/*
 * Shows a discounted store offer. The product id's first dot segment names the full-price product
 * and the second gives the discount percent, and the card shows both prices and the coin amount.
 * While enabled it refreshes a countdown every second and hides itself when its sale config is
 * missing or no longer available.
 */
using System;
using UnionAssets.FLE;
using UnityEngine;
using UnityEngine.UI;

public class OfferBillingItem : BaseBillingItem
{
    #region Variables

    [SerializeField] private Text _coinsLabel = null;
    [SerializeField] private Text _saleLabel = null;
    [SerializeField] private Text _oldCost = null;
    [SerializeField] private Text _currentCost = null;
    [SerializeField] private Text _timer = null;

    private GALMEZA.StoreSale.SaleConfig _saleConfig = null;

    #endregion

    /// <summary>
    /// Returns this so the call can be chained. A null config hides the card on the next timer
    /// tick.
    /// </summary>
    public BaseBillingItem SetConfig(GALMEZA.StoreSale.SaleConfig config)
    {
        _saleConfig = config;
        return this;
    }

    #region MonoBehaviour methods

    private void OnEnable()
    {
        InvokeRepeating("DrawTimerUpdate", 0, 1);
    }

    private void OnDisable()
    {
        CancelInvoke();
    }

    #endregion

    #region Override methods

    public override void InitProduct(UM_InAppProduct product)
    {
        base.InitProduct(product);

        // For example, id "coins500.20" looks up "coins500" for the old price and labels the card
        // "20%" over "Off".
        var productId = product.id.Split('.');
        UM_InAppProduct productWithoutSale = UM_InAppPurchaseManager.GetProductById(productId[0]);

        _saleLabel.text = $"{productId[1]}%\nOff";
        _coinsLabel.text = BillingManager.GetValue(product).ToString();

        _currentCost.text = product.LocalizedPrice;
        _oldCost.text = productWithoutSale.LocalizedPrice;
    }

    private void CheckAvailability()
    {
        if (_saleConfig != null && _saleConfig.IsAvailable())
        {
            return;
        }

        gameObject.SetActive(false);
    }

    /// <summary>
    /// Checks availability first, so an expired sale hides the card before its timer text is
    /// written.
    /// </summary>
    private void DrawTimerUpdate()
    {
        CheckAvailability();
        if (_saleConfig != null)
        {
            _timer.text = _saleConfig.GetTimer();
        }
    }
    #endregion
}
