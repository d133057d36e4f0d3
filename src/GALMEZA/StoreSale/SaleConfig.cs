using System;

namespace GALMEZA.StoreSale
{
    public class SaleConfig
    {
        private readonly DateTime _endTime;

        public SaleConfig(DateTime endTime)
        {
            _endTime = endTime;
        }

        public bool IsAvailable()
        {
            return DateTime.Now < _endTime;
        }

        // time left as hh:mm:ss
        public string GetTimer()
        {
            TimeSpan left = IsAvailable() ? _endTime - DateTime.Now : TimeSpan.Zero;
            return string.Format("{0:00}:{1:00}:{2:00}", (int)left.TotalHours, left.Minutes, left.Seconds);
        }
    }
}
