namespace DiverOffice.BL
{
    using System;

    /// <summary>
    /// 進度狀態參數。
    /// </summary>
    public class EventArgsProgressBar : EventArgs
    {
        /// <summary>
        /// 訊息。
        /// </summary>
        public string Message { get; set; } = string.Empty ;

        /// <summary>
        /// 初始化進度狀態參數。
        /// </summary>
        /// <param name="message">進度訊息。</param>
        /// <param name="percentage">進度百分比。</param>
        public EventArgsProgressBar(string message, int percentage)
        {
            Message = message;
            Percentage = percentage;
        }

        /// <summary>
        /// 進度百分比。
        /// </summary>
        public int Percentage { get; set; }
    }
}
