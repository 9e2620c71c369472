/*
 * Holds the application's selectable UI languages and the one currently in use. A private
 * LanguageCollection reads the languages from the database into dictionaries keyed by id, name and
 * extension. LanguageController is a lazily created singleton that wraps the collection, loads it
 * on construction, forwards lookups and updates, and wraps data-layer errors in DataBLException.
 * The current language is stored in the database as an id; when none is stored, one is chosen from
 * the thread culture and saved. Language also supplies the restart prompt text in its own
 * language.
 */
using DiverOffice.DB;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;

namespace DiverOffice.BL
{
    /// <summary>
    /// Plain language record; Extension is the key that selects translated texts, such as "nl" or
    /// "zh-CHS".
    /// </summary>
    public class Language
    {
        public Language(int id, string name, string extension)
        {
            Id = id;
            Name = name;
            Extension = extension;
        }

        public int Id { get; set; }
        public string Name { get; set; }
        public string Extension { get; set; }

        /// <summary>
        /// Builds a bilingual prompt: the new language's text, a line of 30 equals signs, then the
        /// current language's text, so the message appears in both languages.
        /// </summary>
        public static string ChangeLanguageMessage(Language newLanguage, Language currentLanguage)
        {
            return newLanguage.ChangeLanguageText() + "\n" + new string('=', 30) + " \n" + currentLanguage.ChangeLanguageText();
        }

        /// <summary>
        /// Matches Extension exactly and case-sensitively. Any other extension, including region
        /// forms such as "de-DE", gets the English text.
        /// </summary>
        public string ChangeLanguageText()
        {
            switch (Extension)
            {
                case "nl":
                    return "Om de geselecteerde taal in te laden moet Diver-Office worden herstart. Wilt u de wijziging nu doorvoeren?";
                case "pt":
                    return "Para carregar o idioma selecionado, o Diver-Office precisa ser reiniciado. Você gostaria de alterá-lo agora?";
                case "es":
                    return "Para cargar el idioma seleccionado, es necesario reiniciar el Diver-Office. ¿Desea cambiarlo ahora?";
                case "fr":
                    return "Pour charger la langue sélectionnée, Diver-Office doit être redémarré. Souhaitez-vous la modifier?";
                case "de":
                    return "Um die gewählte Sprache zu laden, muss Diver-Office neu gestartet werden. Möchten Sie die Änderung jetzt vornehmen?";
                case "zh-CHS":
                    return "必须重启Diver-Office软件，才能导入所选语言，您现在需要重启软件吗？";
                case "pl":
                    return "Aby zmienić język interfejsu, trzeba zamknąć i ponownie uruchomić program. Czy chcesz kontynuować?";
                default:
                    return "To load the selected language, Diver-Office needs to be restarted. Would you like to change it now?";
            }
        }
    }

    /// <summary>
    /// Singleton entry point. Construction loads the language list at once, so a database failure
    /// surfaces from the first GetInstance call.
    /// </summary>
    public class LanguageController : IDisposable
    {
        /// <summary>
        /// Shared instance. Dispose and DisposeInstanceIfExists clear it, so the next GetInstance
        /// builds a fresh instance that reloads from the database.
        /// </summary>
        private static LanguageController m_languageController;
        private LanguageCollection m_languageCollection;

        protected LanguageController()
        {
            m_languageCollection = new LanguageCollection();
            m_languageCollection.LoadLanguageList();
        }

        /// <summary>
        /// Returns copies, so callers changing them through the public setters do not touch the
        /// cached Language objects; the array length equals Count.
        /// </summary>
        public Language[] GetAllLanguages
        {
            get
            {
                Language[] allLanguages = new Language[m_languageCollection.Count];
                int index = 0;
                // foreach works here because LanguageCollection exposes a public GetEnumerator,
                // even though it implements no enumerable interface.
                foreach (Language lan in m_languageCollection)
                    allLanguages[index++] = new Language(lan.Id, lan.Name, lan.Extension);
                return allLanguages;
            }
        }

        /// <summary>
        /// Does nothing when no instance has been created.
        /// </summary>
        public static void DisposeInstanceIfExists()
        {
            if (m_languageController != null)
            {
                m_languageController.Dispose();
                m_languageController = null;
            }
        }

        public static LanguageController GetInstance()
        {
            if (m_languageController == null)
            {
                m_languageController = new LanguageController();
            }
            return m_languageController;
        }

        /// <summary>
        /// Disposing also clears the static reference, so a later GetInstance starts over. Methods
        /// called on this disposed object afterwards fail, because the collection is gone.
        /// </summary>
        public void Dispose()
        {
            if (m_languageCollection != null)
            {
                m_languageCollection.Dispose();
                m_languageCollection = null;
            }
            m_languageController = null;
        }

        /// <summary>
        /// Returns null on a first run when no language matches the culture, so callers must handle
        /// null. Other exceptions propagate.
        /// </summary>
        public Language GetCurrentLanguage()
        {
            try
            {
                return m_languageCollection.GetCurrentLanguage();
            }
            catch (DataBLException dataEx)
            {
                throw dataEx;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Name lookup is exact; an unknown name throws KeyNotFoundException from the dictionary.
        /// </summary>
        public Language GetLanguage(string name)
        {
            return m_languageCollection.GetLanguageByName(name);
        }

        /// <summary>
        /// Reloads from the database, replacing everything previously held in the lookup maps.
        /// </summary>
        public void LoadLanguageList()
        {
            try
            {
                m_languageCollection.LoadLanguageList();
            }
            catch (DataBLException dataEx)
            {
                throw dataEx;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Stores the chosen id in the database. The cached list is not changed, and the bool is
        /// whatever the data layer returns.
        /// </summary>
        public bool UpdateCurrentLanguage(int language_id)
        {
            try
            {
                return m_languageCollection.UpdateCurrentLanguage(language_id);
            }
            catch (DataBLException dataEx)
            {
                throw dataEx;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Owns the data access object and three lookup maps; after a load, all three maps hold the
        /// same Language instances.
        /// </summary>
        private class LanguageCollection : IDisposable
        {
            IDataDB m_db;
            private Dictionary<int, Language> m_languagesByID;
            private Dictionary<string, Language> m_languagesByName;
            private Dictionary<string, Language> m_languagesByExtension;
            /// <summary>
            /// Disposes the data access object and empties the maps; the collection cannot be used
            /// afterwards because m_db is null.
            /// </summary>
            public void Dispose()
            {
                m_db.Dispose();
                m_db = null;
                m_languagesByExtension.Clear();
                m_languagesByID.Clear();
                m_languagesByName.Clear();
            }

            /// <summary>
            /// Only obtains the database and creates empty maps; LoadLanguageList must run before
            /// any lookup can find anything.
            /// </summary>
            public LanguageCollection()
            {
                try
                {
                    m_db = DataDBController.GetInstance().IDataDB;
                    m_languagesByID = new Dictionary<int, Language>();
                    m_languagesByName = new Dictionary<string, Language>();
                    m_languagesByExtension = new Dictionary<string, Language>();
                }
                catch (DllNotFoundException dllEx)
                {
                    // A missing native library is reported with the AppMsgWithoutSQLCE message
                    // text, with the original message attached.
                    throw new CustomBLException(AppStrings.AppMsgWithoutSQLCE, dllEx.Message);
                }
                catch (DataDBException dataEx)
                {
                    throw new DataBLException("LanguageCollection.LanguageCollection()", dataEx.Message);
                }
            }

            /// <summary>
            /// Reads every row and puts the same Language object into all three maps.
            /// </summary>
            public void LoadLanguageList()
            {
                try
                {
                    int Id;
                    string Name, Extension;
                    DataTable dtLanguage = new DataTable();
                    m_db.GetLanguageList(dtLanguage);

                    //    Load all the Languages into the dictionaries
                    m_languagesByID.Clear();
                    // Clearing first lets the list be loaded again without duplicate-key errors
                    // from Add.
                    m_languagesByName.Clear();
                    m_languagesByExtension.Clear();

                    foreach (DataRow drLanguage in dtLanguage.Rows)
                    {
                        // The casts require non-null id, name and extension columns. A duplicate
                        // id, name or extension in the table makes Add throw, leaving the maps
                        // partly filled.
                        Id = (int)drLanguage["language_id"];
                        Name = (string)drLanguage["name"];
                        Extension = (string)drLanguage["extension"];

                        Language lan = new Language(Id, Name, Extension);

                        m_languagesByID.Add(Id, lan);
                        m_languagesByName.Add(Name, lan);
                        m_languagesByExtension.Add(Extension, lan);
                    }
                }
                catch (DataDBException dataEx)
                {
                    throw new DataBLException("LanguageCollection.LoadLanguageList()", dataEx.Message);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }

            public bool UpdateCurrentLanguage(int language_id)
            {
                try
                {
                    return m_db.UpdateCurrentLanguage(language_id);
                }
                catch (DataDBException dataEx)
                {
                    throw new DataBLException("LanguageCollection.UpdateCurrentLanguage()", dataEx.Message);
                }
                catch (Exception ex)
                {
                    throw ex;
                }

            }

            /// <summary>
            /// A value of -1 from the database means no language has been stored yet.
            /// </summary>
            public Language GetCurrentLanguage()
            {
                try
                {
                    if (m_db.GetCurrentLanguage() == -1)
                    {
                        // if it is the first time to open software, pick the language that matches the current culture
                        try
                        {
                            // The full culture name is tried first, then the two-letter code. For
                            // example, for "pt-BR", a table holding "pt" but not "pt-BR" matches
                            // on the second lookup.
                            string extension = Thread.CurrentThread.CurrentCulture.Name;
                            string twoLetterISO=Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName;
                            // this section is to overcome the issue that the name of simplified chinese is "zh-cn" NOT "zh-CHS" as used in the translation
                            if (extension.ToLower().Equals("zh-cn") || twoLetterISO.ToLower().Equals("zh"))
                                extension = "zh-CHS";
                            if (m_languagesByExtension.ContainsKey(extension))
                            {
                                Language language = m_languagesByExtension[extension];
                                // The match is saved immediately, so later calls take the
                                // stored-id branch.
                                m_db.UpdateCurrentLanguage(language.Id);
                                return language;
                            }
                            if (m_languagesByExtension.ContainsKey(twoLetterISO))
                            {
                                Language language = m_languagesByExtension[twoLetterISO];
                                m_db.UpdateCurrentLanguage(language.Id);
                                return language;
                            }
                            // there is no matching language in the database.
                            // return null and handle it outside
                        }
                        catch
                        {

                        }
                        // Reached when no extension matches, or when anything in the culture block
                        // threw, because that catch discards the exception.
                        return null;
                    }
                    else
                        return m_languagesByID[m_db.GetCurrentLanguage()];
                }
                catch (DataDBException dataEx)
                {
                    throw new DataBLException("LanguageCollection.GetCurrentLanguage()", dataEx.Message);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }

            /// <summary>
            /// An unknown name throws KeyNotFoundException; there is no fallback.
            /// </summary>
            public Language GetLanguageByName(string name)
            {
                return m_languagesByName[name];
            }

            /// <summary>
            /// Same exact-match rule as the name lookup, keyed by extension.
            /// </summary>
            public Language GetLanguageByExtension(string extension)
            {
                return m_languagesByExtension[extension];
            }

            /// <summary>
            /// Yields the values of the id map.
            /// </summary>
            public IEnumerator<Language> GetEnumerator()
            {
                foreach (Language language in m_languagesByID.Values)
                    yield return language;
            }

            /// <summary>
            /// Number of loaded languages, taken from the id map.
            /// </summary>
            public int Count
            {
                get { return m_languagesByID.Count; }
            }
        }
    }
}
