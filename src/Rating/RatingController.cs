using UnityEngine;

namespace Rating
{
	public enum RatingType { VIP }

	public class RatingController : SingletonMonoBehaviour<RatingController>
	{
		private const string RATING_KEY = "rating_";

		public int GetValue(RatingType type)
		{
			return PlayerPrefs.GetInt(RATING_KEY + type);
		}

		public void ApplyValue(RatingType type, int value)
		{
			PlayerPrefs.SetInt(RATING_KEY + type, GetValue(type) + value);
		}
	}
}
