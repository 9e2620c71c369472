namespace DiverField.WpfClient.ViewModels
{
    #region Usings

    using System;

    #endregion

    public class ChartDataModel
    {
        #region Constructor

        public ChartDataModel()
        {
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the date time.
        /// </summary>
        /// <value>The date time.</value>
        public DateTime DateTime { get; set; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>The value.</value>
        public float Value { get; set; }
        #endregion
    }
}
