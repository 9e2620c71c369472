using System.Xml.Serialization;

namespace DiverOffice.BL
{
    /// <summary>
    /// 此類別用來管理告警參數。
    /// </summary>
    [XmlRoot("Parameters")]
    public class Parameter
    {
        /// <summary>
        /// 參數的名稱。
        /// </summary>
        [XmlAttribute("ParameterName")]
        public string m_parameterName = string.Empty;
        
        /// <summary>
        /// 參數的類型。
        /// </summary>
        [XmlAttribute("ParameterType")]
        public int m_parameterType = 0;

        /// <summary>
        /// 參數的單位。
        /// </summary>
        [XmlAttribute("ParameterUnit")]
        public string m_parameterUnit = string.Empty;

        /// <summary>
        /// 參數的範圍。
        /// </summary>
        [XmlAttribute("Range")]
        public double m_range = 0;

        /// <summary>
        /// 參數的參考值。
        /// </summary>
        [XmlAttribute("Reference")]
        public double m_reference = 0;
    }
}
