using System;
using System.Data;
using System.Text;

namespace DiverOffice.BL
{
	public class SamplingMethodController : IDisposable
	{
		private static SamplingMethodController methodController;
		private SamplingMethod currentMethod;
		private SamplingMethod tempMethod;
		private SamplingMethodCollection samplingMethodCollection;

		protected SamplingMethodController()
		{
			currentMethod = new SamplingMethod();
			tempMethod = new SamplingMethod();
			this.samplingMethodCollection = SamplingMethodCollection.GetInstance();

		}

		public static void DisposeInstanceIfExists()
		{
			if (methodController != null)
			{
				methodController.Dispose();
				methodController = null;
			}
		}

		public void Dispose()
		{
			this.currentMethod = null;
			this.tempMethod = null;

			if (this.samplingMethodCollection != null)
			{
				this.samplingMethodCollection.Dispose();
				this.samplingMethodCollection = null;
			}
            methodController = null;
		}

		public static SamplingMethodController GetInstance()
		{
			if (methodController == null)
			{
				methodController = new SamplingMethodController();
			}

			return methodController;
		}

		#region PublicProperties

		/// <summary>
		/// 
		/// </summary>
		public int MaximumNumberOfSamplesForUserDefinedSamplingMethod
		{
			get
			{
				return SamplingMethodClusterCollection.MaximumNumberOfSamples;
			}
		}

		public SamplingMethod TempMethod
		{
			get
			{
				return tempMethod;
			}
		}
		#endregion

		#region Method functions

		/// <summary>
		/// 
		/// </summary>
		/// <param name="methodCategory"></param>
		/// <returns></returns>
		public DataView LoadMethodList(MethodListCategory methodCategory)
		{
			return samplingMethodCollection.GetMethodListByCategory(methodCategory);
		}

		public void SetTempMethodByShortName(string strShortName)
		{
			this.tempMethod = samplingMethodCollection.GetSamplingMethod(strShortName);
		}

		public bool DoesMethodExist(string strMethodName)
		{
			if (IsPumpingTest(strMethodName))
			{
				return samplingMethodCollection.DoesUserDefinedSamplingMethodExist(strMethodName);
			}

			return true;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="strSampleMethod"></param>
		/// <returns></returns>
		public bool IsPumpingTest(string strSampleMethod)
		{
			return SamplingMethodCollection.IsPumpingTest(strSampleMethod);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="strSampleMethod"></param>
		/// <returns></returns>
		public bool IsFixedSampleMethod(string strSampleMethod)
		{
			return SamplingMethodCollection.IsFixedSampleMethod(strSampleMethod);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="strSampleMethod"></param>
		/// <returns></returns>
		public bool IsAveragingSampleMethod(string strSampleMethod)
		{
			return SamplingMethodCollection.IsAveragingSampleMethod(strSampleMethod);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="strSampleMethod"></param>
		/// <returns></returns>
		public bool IsFixedSampleMethodRing(string strSampleMethod)
		{
			return SamplingMethodCollection.IsFixedSampleMethodRing(strSampleMethod);
		}


		/// <summary>
		/// 
		/// </summary>
		/// <param name="strSampleMethod"></param>
		/// <returns></returns>
		public bool IsEventBasedSampleMethod(string strSampleMethod)
		{
			return SamplingMethodCollection.IsEventBase(strSampleMethod);
		}

		/// <summary>
		/// Checks the threshold percentage of an event based logger method.
		/// </summary>
		/// <param name="strLoggerMethod"></param>
		/// <param name="strLoggerPercent"></param>
		/// <returns></returns>
		public bool IsValidThreshold(string strLoggerMethod, string strLoggerPercent)
		{
			if (!IsEventBase(strLoggerMethod))
			{
				return true;
			}

			double dblValue;
			if (!double.TryParse(strLoggerPercent, out dblValue))
			{
				return false;
			}

			dblValue *= 10;
			int nValue = (int)dblValue;
			int nMin = 1;
			int nMax = 250;

			if (nValue >= nMin && nValue <= nMax)
			{
				return true;
			}

			return false;
		}

		public bool IsValidSamplingUnit(LoggerSampleRateUnit enumSampleRateUnit, bool CTD){

            if ((enumSampleRateUnit == LoggerSampleRateUnit.HalfSecond) && CTD)
            {
                return false;
            }
            return true;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="strSampleMethod"></param>
		/// <returns></returns>
		public static string GetEventBasedPercent(string strSampleMethod)
		{
			double dblValue = Convert.ToInt32(strSampleMethod.Substring(1, 3).Trim(), 10);
			dblValue /= 10;
			return dblValue.ToString();
		}

		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		public static string GetEventBaseShortName()
		{
			return "L000";
		}

		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		public static string GetAveragingShortName()
		{
			return "TXYY";
		}

		public static bool IsEventBase(string strSampleMethod)
		{
			return SamplingMethodCollection.IsEventBase(strSampleMethod);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="strLoggerMethod"></param>
		/// <param name="strLoggerPercent"></param>
		/// <returns></returns>
		public static string CreateSampleMethodCommand(string strLoggerMethod, string strLoggerPercent)
		{
			string strSampleMethod = strLoggerMethod;
			if (IsEventBase(strLoggerMethod))
			{
				int value = (int)(Convert.ToDouble(strLoggerPercent) * 10);
				strSampleMethod = "L" + value.ToString("D3");
			}

			return strSampleMethod;
		}

		/// <summary>
		/// Initialize temporary sampling method object
		/// </summary>
		public void SetTempMethodEmpty()
		{
			this.tempMethod = new SamplingMethod();
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="samplingMethodClusterCollection"></param>
		/// <returns></returns>
		public bool IsValidClustersEveryRow(SamplingMethodClusterCollection samplingMethodClusterCollection)
		{
			return samplingMethodClusterCollection.IsValidClustersEveryRow();
		}
		/// <summary>
		/// 
		/// </summary>
		/// <param name="samplingMethodClusterCollection"></param>
		/// <returns></returns>
		public bool IsValidClustersAllRows(SamplingMethodClusterCollection samplingMethodClusterCollection)
		{
			return samplingMethodClusterCollection.IsValidClustersAllRows();
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="samplingMethodClusterCollection"></param>
		/// <returns></returns>
		public bool IsValidClustersSummary(SamplingMethodClusterCollection samplingMethodClusterCollection)
		{
			return samplingMethodClusterCollection.IsValidClustersSummary();
		}

        /// <summary>
		/// Replace when pulling MethodData to an individual Form.
		/// </summary>
		/// <param name="strLoggerRateValue"></param>
		/// <param name="enumSampleRateUnit"></param>
		/// <returns></returns>
		public bool IsValidSampleRate(string strLoggerRateValue, LoggerSampleRateUnit enumSampleRateUnit)
		{
			return SamplingMethod.IsValidSampleRate(strLoggerRateValue, enumSampleRateUnit, false);
		}
		
		/// <summary>
		/// 
		/// </summary>
		/// <param name="strDisplayName"></param>
		/// <returns></returns>
		public bool IsValidDisplayName(string strDisplayName)
		{
			return SamplingMethod.IsValidDisplayName(strDisplayName);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="newSamplingMethod"></param>
		public void SaveNewMethod(SamplingMethod newSamplingMethod)
		{
			this.samplingMethodCollection.SaveNewSamplingMethod(newSamplingMethod);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="existingSamplingMethod"></param>
		public void SaveExistingMethod(SamplingMethod existingSamplingMethod)
		{
			this.samplingMethodCollection.SaveExistingSamplingMethod(existingSamplingMethod);
		}

		/// <summary>
		/// Save the temporary sampling method data to the database.
		/// This method automatically decides whether the input data should be saved as a NEW sampling method or as an EXISTING sampling method.
		/// A new method is only saved when a free user defined short name is left.
		/// </summary>
		public void SaveMethod()
		{
			if (tempMethod.IsNew())
			{
				if (samplingMethodCollection.NewShortName != "")
				{
					tempMethod.ShortName = samplingMethodCollection.NewShortName;
					SaveNewMethod(tempMethod);
				}
			}
			else
			{
				SaveExistingMethod(tempMethod);
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="strShortName"></param>
		/// <returns></returns>
		public bool DeleteSamplingMethod(string strShortName)
		{
			return this.samplingMethodCollection.DeleteSamplingMethod(strShortName);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		public bool CanCreateNewMethod()
		{
			return samplingMethodCollection.CanCreateNewMethod();
		}

		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		public bool IsTempMethodModified()
		{
			if (tempMethod.IsNew())
			{
				SamplingMethod smNew = new SamplingMethod();
				return (!tempMethod.Equals(smNew));
			}
			else
			{
				SamplingMethod smExisting = samplingMethodCollection.GetSamplingMethod(tempMethod.ShortName);
				return (!smExisting.Equals(tempMethod));
			}
		}

        /// <summary>
        /// 指定したサンプリングメソッドの名称を取得する。
        /// 「LDxx」などshort_nameを受け取り、display_nameをキーとしてリソースから名称を得る
        /// </summary>
        /// <param name="shortName">指定したサンプリングメソッドのshort_nameを受け取る</param>
        /// <returns>リソースに登録された名称、登録がないときはnull</returns>
        public string GetSamplingMethodDisplayName(string shortName)
        {
            string displayName = string.Empty;

            displayName = this.samplingMethodCollection.GetSamplingMethodDisplayName(shortName);
            displayName = AppStrings.ResourceManager.GetString(displayName);
            return displayName;
        }
		#endregion
	}
}
