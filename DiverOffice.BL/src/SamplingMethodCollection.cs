using System;
using System.Collections.Generic;
using System.Data;
using DiverOffice.DB;

namespace DiverOffice.BL
{
	public class SamplingMethodCollection : IDisposable
	{
		/// <summary>
		/// Only one instance for the this class is created in this application
		/// </summary>
		private static SamplingMethodCollection samplingMethodCollection;
		private IDataDB db;
		private DataTable methodList;
		private const string NOMORESHORTNAME = "";

		/// <summary>
		/// Singleton
		/// </summary>
		protected SamplingMethodCollection()
		{
			Initialize();
		}

		/// <summary>
		/// Method list is loaded from the database when this class is initialized.
		/// Only one instance for this class is created in this application and it is not destroyed until the application finishes.
		/// </summary>
		private void Initialize()
		{
			this.db = DataDBController.GetInstance().IDataDB;

			methodList = new DataTable();
			methodList.Columns.Add("gui_name", typeof(string));
			LoadMethodList();

            // The loaded table gets short_name as its primary key.
            DataColumn[] pk = new DataColumn[1];
            pk[0] = methodList.Columns["short_name"];
            methodList.PrimaryKey = pk;
		}

		public void Dispose()
		{
			if (this.db != null)
			{
				this.db.Dispose();
				this.db = null;
			}

			if (this.methodList != null)
			{
				this.methodList.Dispose();
				this.methodList = null;
			}
            samplingMethodCollection = null;
		}

		public static void DisposeInstanceIfExists()
		{
			if (samplingMethodCollection != null)
			{
				samplingMethodCollection.Dispose();
				samplingMethodCollection = null;
			}
		}

		/// <summary>
		/// Only one instance for the SamplingMethodCollection class is created in this application and it is gone when the applications stops.
		/// </summary>
		/// <returns></returns>
		public static SamplingMethodCollection GetInstance()
		{
			if (samplingMethodCollection == null)
			{
				samplingMethodCollection = new SamplingMethodCollection();
			}

			return samplingMethodCollection;
		}

		/// <summary>
		/// Loads the whole method data including hard-coded methods and user defined methods.
		/// </summary>
		/// <returns>Returns value False if database error occurred.</returns>
        private bool LoadMethodList()
        {
            try
            {
                DataTable dtGarbage = this.methodList.Clone();
                this.db.LoadMethodList(dtGarbage);

                this.methodList = dtGarbage;

                foreach (DataRow dr in this.methodList.Rows)
                {

                    // if this is a user defined method, copy display_name to gui_name

                    if (IsUserDefinedPumpingTest((string)dr["short_name"]))
                    {
                        dr["gui_name"] = dr["display_name"];
                    }

                    // otherwise, use gui name from resource file
                    else
                    {
                        dr["gui_name"] = AppStrings.ResourceManager.GetString((string)dr["display_name"]);
                    }
                }
                this.methodList.AcceptChanges();
                return true;
            }
            catch (DataDBException ex)
            {
                throw new DataBLException("SamplingMethodCollection.LoadMethodList()", ex.Message);
            }

        }

		/// <summary>
		/// A FilteredDataView is created by methodCategory and returns it.
		/// </summary>
		/// <param name="methodCategory">A enum value specifying what kind of dataview expected</param>
		/// <returns></returns>
		public DataView GetMethodListByCategory(MethodListCategory methodCategory)
		{
			DataView dv = new DataView(this.methodList);

			switch (methodCategory)
			{
				case MethodListCategory.CTD17:
				case MethodListCategory.CTD24:
					dv.RowFilter = this.FilterMethodList(methodCategory, dv);
					break;
				case MethodListCategory.TD19:
					dv.RowFilter = "short_name IN ('TR  ', 'T   ')";
					break;
				case MethodListCategory.TD21:
                    string str = "short_name IN ('TR  ', 'T   '";
                    if (ApplicationController.License?.EnableAveragingSampleMethodForDI8xx == true) str += ", 'TXYY'";
                    if (ApplicationController.License?.EnableEventBasedSampleMethodForDI8xx == true) str += ", 'L000'";
                    if (ApplicationController.License?.EnablePumpingTestSampleMethodForDI8xx == true) str = "(short_name LIKE 'LD%') OR " + str + ", 'LA  ', 'LB  ', 'LC  ', 'LE  ', 'LF  ', 'LG  ', 'LH  '";
                    str += ")";
                    dv.RowFilter = str;
					break;
				case MethodListCategory.Micro15_Cera16:
					dv.RowFilter = "short_name NOT IN ('TR  ')";
					break;
				case MethodListCategory.TD14_15_16:
                    dv.RowFilter =
                        "short_name NOT IN ('TR  ') " +
                        "AND" +
                        "(" +
                        "(short_name LIKE 'LD%') OR short_name IN ('LA  ', 'LB  ', 'LC  ', 'LE  ', 'LF  ', 'LG  ', 'LH  ', 'T   ', 'L000', 'TXYY')" +
                        ")";
                    break;
				case MethodListCategory.NewTDEditor:
                    dv.RowFilter = "short_name LIKE 'LD%' AND short_name NOT IN ('TR  ')";
					break;
				case MethodListCategory.OldTD:
					dv.RowFilter = "short_name NOT LIKE 'LD%' AND short_name NOT IN ('TR  ', 'LE  ', 'LF  ', 'LG  ', 'LH  ') AND short_name NOT IN ('TXYY')";
					break;
				case MethodListCategory.NotTD:
					dv.RowFilter = "short_name NOT LIKE 'LD%' AND short_name NOT IN ('TR  ', 'LA  ', 'LB  ', 'LC  ', 'LE  ', 'LF  ', 'LG  ', 'LH  ' ,'TXYY')";
					break;
				case MethodListCategory.Fixed:
					dv.RowFilter = "short_name = 'T   '";
					break;
                case MethodListCategory.None:
                    dv.RowFilter = "1=0";
                    break;
                case MethodListCategory.All:
					break;
				default:
					dv.RowFilter = "1=0";
					break;
			}

			return dv;
		}

        private string FilterMethodList(MethodListCategory methodCategory, DataView dv)
        {
            string str = string.Empty;
            if (methodCategory == MethodListCategory.CTD17 || methodCategory == MethodListCategory.CTD24)
            {
                List<string> l = new List<string> { "'LA  '", "'LE  '", "'LF  '", "'LG  '", "'LH  '" };
                if (methodCategory == MethodListCategory.CTD17)
                {
                    l.Add("'TR  '");
                }
                // 現在登録されているsample methodリストを参照して、LDスロットのbase sample rateがT50のものを抽出し、sample method filerを更新する⇒T50の時間Logging filterを更新する
                if (dv != null)
                {
                    foreach (DataRow dr in dv.Table.Rows)
                    {
                        if ((dr["short_name"].ToString().Trim().Length >= 2) &&
                            (dr["short_name"].ToString().Trim().Substring(0, 2) == "LD") &&
                            dr["base_sample_rate"].ToString() == "T50")
                        {
                            l.Add(" '" + dr["short_name"].ToString().Trim() + "'");
                        }
                    }
                }
                str = "short_name NOT IN (" + string.Join(", ", l) + ")";
            }
            return str;
        }

        /// <summary>
        /// Determines whethaer the specified sample method is for pumping test or a general method
        /// </summary>
        /// <param name="strSampleMethod">sample method specified</param>
        /// <returns></returns>
        public static bool IsPumpingTest(string strSampleMethod)
		{
			// if method id is empty
			if (strSampleMethod == null || strSampleMethod == "")
			{
				return false;
			}
			
			// internal or external logger
			if (strSampleMethod == "LA  "
				|| strSampleMethod == "LB  "
				|| strSampleMethod == "LC  "
				|| strSampleMethod == "LE  "
				|| strSampleMethod == "LF  "
				|| strSampleMethod == "LG  "
				|| strSampleMethod == "LH  ")
			{
				return true;
			}
			// user defined method
			else if (strSampleMethod.Substring(0, 2) == "LD"
				&& Utility.IsInteger(strSampleMethod.Substring(2)))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Determines whether the specified sample method is a fixed sample method
		/// </summary>
		/// <param name="strSampleMethod"></param>
		/// <returns></returns>
		public static bool IsFixedSampleMethod(string strSampleMethod)
		{
            if (strSampleMethod == null || strSampleMethod == "")
			{
				return false;
			}

			if (strSampleMethod.Trim() == FixedSampleMethodSymbol)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		public static string FixedSampleMethodSymbol
		{
			get
			{
				return "T";
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="strSampleMethod"></param>
		/// <returns></returns>
		public static bool IsAveragingSampleMethod(string strSampleMethod)
		{
            if (strSampleMethod == null || strSampleMethod == "")
			{
				return false;
			}

            if (strSampleMethod.Trim().Length > 2 && strSampleMethod.StartsWith("T"))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="strSampleMethod"></param>
		/// <returns></returns>
		public static bool IsUserDefinedPumpingTest(string strSampleMethod)
		{
			if (strSampleMethod.Substring(0, 2) == "LD" && Utility.IsInteger(strSampleMethod.Substring(2)))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="sampleMethod"></param>
		/// <returns></returns>
        public static bool IsEventBase(string sampleMethod)
		{
            if (sampleMethod == "" || sampleMethod == null)
            {
                return false;
            }

            if (sampleMethod.Substring(0, 1) == "L" && Utility.IsInteger(sampleMethod.Substring(1)))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="strSampleMethod"></param>
		/// <returns></returns>
		public static bool IsFixedSampleMethodRing(string strSampleMethod)
		{
			if (strSampleMethod.Substring(0, 2) == "TR")
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// This is used by SamplingController for new user defined method checking
		/// </summary>
		/// <param name="strMethodName">method id to look up.</param>
		/// <returns>True if a sampling method with the specified method id is in the method list, otherwise false.</returns>
		public bool DoesUserDefinedSamplingMethodExist(string strMethodName)
		{
			DataView dv = GetMethodListByCategory(MethodListCategory.All);
			dv.Sort = "short_name";

			if (dv.Find(strMethodName) >= 0)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Searches and returns the properties of sampling method corresponding to the specified short name.
		/// </summary>
		/// <param name="strShortName">the short name of the sampling method to return</param>
		/// <returns>The SamplingMethod object with the properties of the sampling method corresponding to the specified short name.</returns>
		public SamplingMethod GetSamplingMethod(string strShortName)
		{
			SamplingMethod temp = new SamplingMethod();

			DataRow dr = this.methodList.Rows.Find(strShortName);
			temp.ShortName = dr["short_name"].ToString();
			temp.DisplayName = dr["display_name"].ToString();
			temp.BaseSampleRate = dr["base_sample_rate"].ToString();
			temp.MethodClusters.Values = (byte[])dr["clusters"];
			temp.Description = dr["description"].ToString();

			return temp;
		}

        public string GetSamplingMethodDisplayName(string strShortName)
		{
			string displayName = string.Empty;

			DataRow dr = this.methodList.Rows.Find(strShortName);
			displayName = dr["display_name"].ToString();

			return displayName;
		}

		/// <summary>
		/// 
		/// </summary>
		public static bool HasGap(string strSampleMode)
		{
			if (strSampleMode.Substring(0, 1) != "L")
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// 
		/// </summary>
		public string NewShortName
		{
			get
			{
				for (int i = 0; i < 100; i++)
				{
					string strNewShortName = "LD" + i.ToString("D2");
					if (this.methodList.Rows.Find(strNewShortName) == null)
					{
						return strNewShortName;
					}
				}
				return NOMORESHORTNAME;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		public bool CanCreateNewMethod()
		{
            if (NewShortName == NOMORESHORTNAME)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="newSamplingMethod"></param>
		/// <returns></returns>
		public bool SaveNewSamplingMethod(SamplingMethod newSamplingMethod)
		{
			try
			{
				db.SaveNewSamplingMethod(
					newSamplingMethod.ShortName,
					newSamplingMethod.DisplayName,
					newSamplingMethod.BaseSampleRate,
					newSamplingMethod.MethodClusters.Values,
					newSamplingMethod.Description);

				LoadMethodList();

				return true;
			}
			catch (DataBaseFullDBException ex)
			{
				throw new DataBLException(AppStrings.appMsgDatabaseFullMessage, ex);
			}
			catch (DataDBException ex)
			{
				throw new DataBLException("SamplingMethodCollection.AddNewSamplingMethod()", ex.Message);
			}

		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="existingSamplingMethod"></param>
		/// <returns></returns>
		public bool SaveExistingSamplingMethod(SamplingMethod existingSamplingMethod)
		{
			try
			{
				db.SaveExistingSamplingMethod(
					existingSamplingMethod.ShortName,
					existingSamplingMethod.DisplayName,
					existingSamplingMethod.BaseSampleRate,
					existingSamplingMethod.MethodClusters.Values,
					existingSamplingMethod.Description);

				LoadMethodList();

				return true;
			}
			catch (DataDBException ex)
			{
				throw new DataBLException("SamplingMethodCollection.SaveExistingSamplingMethod()", ex.Message);
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="strShortName"></param>
		/// <returns></returns>
		public bool DeleteSamplingMethod(string strShortName)
		{
			try
			{
				db.DeleteSamplingMethod(strShortName);

				LoadMethodList();

				return true;
			}
			catch (DataDBException ex)
			{
				throw new DataBLException("SamplingMethodCollection.DeleteSamplingMethod()", ex.Message);
			}
		}

	}
}
