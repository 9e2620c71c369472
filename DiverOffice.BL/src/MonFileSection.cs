/*
 * Splits one section of a MON file, supplied as a memory stream, into fields and a flat list of
 * value strings. A caller fills Name, CreatedBy, NumberOfParameters and SectionStream, and for
 * header and settings sections also a Fields list of MonFileField objects in the order their lines
 * appear; then it calls ParseSection once. ParseSection reads the bracketed title line and hands
 * the rest of the stream to one of four private parsers, chosen by Name and CreatedBy. Each parser
 * appends strings to Values, and the head and settings parsers also fill the matching Fields
 * entries, which GetField and SetField later look up by name.
 */
using System.Collections;
using System.IO;

namespace DiverOffice.BL
{
    /// <summary>
    /// 'MON File Section
    /// The class holds information for a part of 'MON File
    /// </summary>
    class MonFileSection
    {
        /// <summary>
        /// 
        /// </summary>
        private const string DELIMITER = " ";
        /// <summary>
        /// 
        /// </summary>
        private const int LENGTHOFDATA = 11;
        /// <summary>
        /// 
        /// </summary>
        private const int LENGTHOFDATE = 10;
        /// <summary>
        /// 
        /// </summary>
        private const int LENGTHOFTIME = 11;
        /// <summary>
        /// 
        /// </summary>
        private MemoryStream m_sectionStream;
        #region Public properties

        /// <summary>
        /// Only tested in ParseSection for the substring "LDM"; when it is present, data lines are
        /// read as fixed-width columns, otherwise as space-separated tokens.
        /// </summary>
        public string CreatedBy { get; set; } = string.Empty;

        /// <summary>
        /// 
        /// </summary>
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// 
        /// </summary>
        public string SectionNameInFile { get; set; } = string.Empty;

        /// <summary>
        /// 
        /// </summary>
        public MonFileSection()
        {
            // Both lists and the stream start empty, so a section can be built and filled before
            // parsing; Fields holds MonFileField objects while Values holds plain strings.
            Fields = new ArrayList();
            Values = new ArrayList();
            m_sectionStream = new MemoryStream();
        }

        /// <summary>
        /// 
        /// </summary>
        public int CountOfLines { get; set; }
 
        /// <summary>
        /// 
        /// </summary>
        public ArrayList Fields { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public bool LoseData { get; private set; }

        /// <summary>
        /// 
        /// </summary>
        public int NumberOfParameters { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public MemoryStream SectionStream
        {
            // Write-only; the StreamReader in ParseSection starts at the stream's current
            // position, so a stream left at its end gives no lines to parse.
            set
            {
                m_sectionStream = value;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public SectionType SectionType { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public ArrayList Values { get; }

        #endregion

        /// <summary>
        /// 
        /// </summary>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        public MonFileField GetField(string fieldName)
        {
            try
            {
                // Names are compared case-insensitively with every space removed, so "Start
                // date/time" and "startdate/time" match; the first match is returned, and null
                // means no entry has that name. Every entry must be a MonFileField, since a null
                // from the as-cast is dereferenced.
                for (int i = 0; i < this.Fields.Count; i++)
                {
                    MonFileField field = this.Fields[i] as MonFileField;
                    if (string.Compare(field.Name.Replace(DELIMITER, string.Empty), fieldName.Replace(DELIMITER, string.Empty), true) == 0)
                    {
                        return field;
                    }
                }
                return null;
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public void ParseSection()
        {
            try
            {
                FileContentErrorException fcee = new FileContentErrorException();
                StreamReader streamReader = new StreamReader(this.m_sectionStream);
                // The first line is the section's bracketed title; it is consumed here in every
                // branch, so each parser below starts on the following line.
                string content = streamReader.ReadLine();

                // "Head" is matched case-insensitively, while "Data" below uses exact Equals; any
                // other name is parsed as a settings section.
                if (string.Compare(this.Name, "Head", true) == 0)
                {
                    // Any failure inside a parser is replaced by a FileContentErrorException whose
                    // PartOfError names the section kind, so the original exception and its
                    // message do not reach the caller.
                    try
                    {
                        this.ParseSectionHead(streamReader, ":");
                    }
                    catch
                    {
                        fcee.PartOfError = AppStrings.appMsgMONFileHeadError;
                        throw fcee;
                    }
                }
                else
                {
                    // Takes the text between the first '[' and the first ']', e.g. "[Channel 1]"
                    // gives "Channel 1". This runs outside the inner try blocks, so a title
                    // without brackets throws a plain exception rather than
                    // FileContentErrorException.
                    int index = content.IndexOf("[");
                    int indexEnd = content.IndexOf("]");
                    this.SectionNameInFile = content.Substring(index + 1, indexEnd - index - 1);

                    if (this.Name.Equals("Data"))
                    {
                        try
                        {
                            if (this.CreatedBy.IndexOf("LDM") >= 0)
                            {
                                this.ParseSectionData(streamReader);
                            }
                            else
                            {
                                this.ParseSectionData(streamReader, DELIMITER, this.NumberOfParameters);
                            }
                        }
                        catch
                        {
                            fcee.PartOfError = AppStrings.appMsgMONFileDataError;
                            throw fcee;
                        }
                    }
                    else
                    {
                        try
                        {
                            this.ParseSectionSettings(streamReader, "=");
                        }
                        catch
                        {
                            fcee.PartOfError = AppStrings.appMsgMONFileSettingsError;
                            throw fcee;
                        }
                    }
                }
            }
            catch (FileContentErrorException fcee)
            {
                throw fcee;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="fieldName"></param>
        /// <param name="value"></param>
        public void SetField(string fieldName, string value)
        {
            try
            {
                // Uses the same space-free, case-insensitive match as GetField, but updates every
                // matching entry instead of only the first; when nothing matches, Fields is left
                // unchanged.
                for (int i = 0; i < this.Fields.Count; i++)
                {
                    if (string.Compare((Fields[i] as MonFileField).Name.Replace(DELIMITER, string.Empty), fieldName.Replace(DELIMITER, string.Empty), true) == 0)
                    {
                        (Fields[i] as MonFileField).Value = value;
                    }
                }
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="streamReader"></param>
        /// <param name="delimit"></param>
        /// <param name="numberOfParameters"></param>
        /// <returns></returns>
        private void ParseSectionData(StreamReader streamReader, string delimit, int numberOfParameters)
        {
            try
            {
                // Discards the line after the title. EndOfStream is tested before each read, so
                // every remaining line is processed.
                string contentParsed = streamReader.ReadLine();
                while (!streamReader.EndOfStream)
                {
                    string[] temp;
                    int index = 0;
                    // Each row is expected to hold two leading columns plus one token per
                    // parameter, hence numberOfParameters + 2 slots; a row with more tokens than
                    // that overruns the array and throws.
                    temp = new string[numberOfParameters + 2];

                    contentParsed = streamReader.ReadLine();
                    // Tabs become spaces, so tab-separated and space-separated rows split the same
                    // way.
                    contentParsed = contentParsed.Replace("\t", " ");
                    if (contentParsed.Equals("END OF DATA FILE OF DATALOGGER FOR WINDOWS"))
                    {
                        // Do nothing
                    }
                    else
                    {
                        int indexDelimit = -1;
                        // Repeatedly cuts off the text before the first space and keeps the
                        // trimmed remainder; the last token is stored after the loop. The test is
                        // > 0, so a row that starts with a space stays whole as a single token.
                        while ((indexDelimit = contentParsed.IndexOf(delimit)) > 0)
                        {
                            string subString = string.Empty;
                            string remindString = string.Empty;

                            subString = contentParsed.Substring(0, indexDelimit).Trim();
                            remindString = contentParsed.Substring(indexDelimit + 1, contentParsed.Length - indexDelimit - 1).Trim();
                            if (!subString.Equals(string.Empty))
                            {
                                temp[index++] = subString;
                                contentParsed = remindString;
                            }
                        }
                        temp[index++] = contentParsed;

                        // Example with numberOfParameters = 2: "a b 1.5 2.0" yields four tokens,
                        // and all of them are added. "a b 1.5" yields three, so Values gets "a",
                        // "b", "" and "1.5", and LoseData is set. Rows with any other count are
                        // skipped, so Values always grows by exactly numberOfParameters + 2
                        // strings per accepted row.
                        if (index == numberOfParameters + 2)
                        {
                            for (int j = 0; j < numberOfParameters + 2; j++)
                            {
                                this.Values.Add(temp[j]);
                            }

                        }
                        else if (index == numberOfParameters + 1)
                        {
                            this.Values.Add(temp[0]);
                            this.Values.Add(temp[1]);
                            this.Values.Add(string.Empty);
                            for (int j = 2; j < numberOfParameters + 1; j++)
                            {
                                this.Values.Add(temp[j]);
                            }
                            this.LoseData = true;
                        }
                    }
                }
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="streamReader"></param>
        /// <returns></returns>
        private void ParseSectionData(StreamReader streamReader)
        {
            try
            {
                // Skips the line after the title, just as the delimited parser does.
                string contentParsed = streamReader.ReadLine();

                while (!streamReader.EndOfStream)
                {
                    contentParsed = streamReader.ReadLine();
                    if (contentParsed.Equals("END OF DATA FILE OF DATALOGGER FOR WINDOWS"))
                    {
                        // Do nothing
                    }
                    else
                    {
                        int index = 0;
                        // Columns are fixed width: a 10-character first column at positions 0–9,
                        // then 11-character columns each after one separator character, so the
                        // second column is 11–21, the first parameter 23–33 and the second 35–45.
                        // A line that ends before the last column's end makes Substring throw.
                        string datetime = contentParsed.Substring(index, LENGTHOFDATE).Trim();
                        index += LENGTHOFDATE + 1;
                        this.Values.Add(datetime);

                        string microsecs = contentParsed.Substring(index, LENGTHOFDATA).Trim();
                        index += LENGTHOFDATA + 1;
                        this.Values.Add(microsecs);

                        for (int i = 0; i < this.NumberOfParameters; i++)
                        {
                            string valueInFile = contentParsed.Substring(index, LENGTHOFDATA).Trim();
                            index += LENGTHOFDATA + 1;
                            this.Values.Add(valueInFile);
                            // A blank parameter column is still added as an empty string, so each
                            // row contributes NumberOfParameters + 2 values; only LoseData records
                            // the gap.
                            if (valueInFile.Equals(string.Empty))
                            {
                                this.LoseData = true;
                            }
                        }
                    }
                }
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="streamReader"></param>
        /// <param name="delimit"></param>
        /// <returns></returns>
        private void ParseSectionHead(StreamReader streamReader, string delimit)
        {
            try
            {
                int i = 0;
                while (!streamReader.EndOfStream)
                {
                    string content = streamReader.ReadLine();
                    // Only the first ':' splits the line, so a value may itself contain colons;
                    // lines with no ':' or starting with ':' are skipped. Each accepted line fills
                    // the next Fields entry in order, so Fields must hold at least as many entries
                    // as there are such lines.
                    int index = content.IndexOf(delimit);
                    if (index > 0)
                    {
                        string subString = string.Empty;
                        string remindString = string.Empty;

                        subString = content.Substring(0, index).Trim();
                        remindString = content.Substring(index + 1, content.Length - index - 1).Trim();
                        if (!subString.Equals(string.Empty))
                        {
                            MonFileField file = this.Fields[i++] as MonFileField;
                            if (string.Compare(subString, "TIME", true) == 0)
                            {
                                // In the TIME value, hyphens become colons, e.g. "h-m-s" becomes
                                // "h:m:s".
                                remindString = remindString.Replace("-", ":");
                            }
                            file.NameInFile = subString;
                            file.Value = remindString;

                            this.Values.Add(remindString);
                        }
                    }
                }
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="streamReader"></param>
        /// <param name="delimit"></param>
        /// <returns></returns>
        private void ParseSectionSettings(StreamReader streamReader, string delimit)
        {
            try
            {
                int i = 0;
                while (!streamReader.EndOfStream)
                {
                    string content = streamReader.ReadLine();
                    int index = content.IndexOf(delimit);
                    // Unlike the header parser, a line starting with '=' is accepted here. Its
                    // Fields slot is consumed before the empty-name check, so such a line uses up
                    // an entry without storing anything.
                    if (index >= 0)
                    {
                        string subString = string.Empty;
                        string remindString = string.Empty;

                        subString = content.Substring(0, index).Trim();
                        remindString = content.Substring(index + 1, content.Length - index - 1).Trim();

                        MonFileField file = this.Fields[i++] as MonFileField;

                        if (!subString.Equals(string.Empty))
                        {
                            file.NameInFile = subString;

                            // These four settings carry a number and a unit in one value, split at
                            // the first space: "12.5 m" gives value "12.5" and Unit "m". With no
                            // space, the whole text is the value and Unit stays empty.
                            if (string.Compare(file.Name, "Reference level", true) == 0
                                || string.Compare(file.Name, "Range", true) == 0
                                || string.Compare(file.Name, "Master level", true) == 0
                                || string.Compare(file.Name, "Altitude", true) == 0)
                            {
                                int demIndex = remindString.IndexOf(" ");
                                if (remindString.Length > 0)
                                {
                                    string value= string.Empty;
                                    string unit = string.Empty;

                                    if (demIndex >= 0)
                                    {
                                        value = remindString.Substring(0, demIndex).Trim();
                                        unit = remindString.Substring(demIndex + 1, remindString.Length - demIndex - 1).Trim();
                                    }
                                    else
                                    {
                                        value = remindString;
                                    }

                                    // When the value text is not numeric, and IsConvertible
                                    // accepts it while rejecting the unit text, the value is taken
                                    // as a unit with no number: Unit receives the value text and
                                    // the stored value becomes empty.
                                    if (!Utility.IsNumeric(value)
                                        && (ZenraTor.Units.UnitConverter.Unit.IsConvertible(value, value)
                                        && !ZenraTor.Units.UnitConverter.Unit.IsConvertible(unit, unit)))
                                    {
                                        unit = value;
                                        value = string.Empty;
                                    }

                                    file.Unit = unit;
                                    remindString = value;
                                }
                            }
                            // Start and end date/time values that contain a space are rewritten
                            // from "time date" to "date time". Hyphens in the date become slashes,
                            // the time parts are reversed around ':' and the date parts around
                            // '/', and "20" is prefixed to the date. For example, "a:b:c x-y-z"
                            // becomes "20z/y/x c:b:a".
                            if ((string.Compare(file.Name.Replace(DELIMITER, string.Empty), "Startdate/time", true) == 0
                                || string.Compare(file.Name.Replace(DELIMITER, string.Empty), "Enddate/time", true) == 0)
                                && remindString.IndexOf(DELIMITER) >= 0)
                            {
                                int spaceIndex = remindString.IndexOf(DELIMITER);
                                string time = remindString.Substring(0, spaceIndex).Trim();
                                string date = remindString.Substring(spaceIndex + 1, remindString.Length - spaceIndex - 1).Trim();
                                if (date.IndexOf('-') > 0)
                                {
                                    date = date.Replace('-', '/');
                                }
                                ReverseString(ref time, ':');
                                ReverseString(ref date, '/');
                                date = "20" + date;
                                remindString = date + DELIMITER + time;
                            }
                            // The possibly rewritten value is stored both on the field and in
                            // Values, so Values holds one string per settings line with a
                            // non-empty name.
                            file.Value = remindString;

                            this.Values.Add(remindString);
                        }
                    }
                }
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="data"></param>
		/// <param name="delimit">区切り文字、ex: ':' '/'  </param>
        /// <returns></returns>
		private void ReverseString(ref string data, char delimit)
        {
            // Rebuilds the string by prepending each part, putting the delimiter before every part
            // except the last, so "a/b/c" becomes "c/b/a"; text without the delimiter comes back
            // unchanged.
            string[] newStrData = data.Split(delimit);
            int strDataLen = newStrData.Length;

            if (strDataLen <= 0)
            {
                return;
            }

            data = string.Empty;
            for (int dataLoopCnt = 0; dataLoopCnt < strDataLen; dataLoopCnt++)
            {
                if (dataLoopCnt + 1 < strDataLen)
                {
                    data = delimit.ToString() + newStrData[dataLoopCnt] + data;
                }
                else
                {
                    data = newStrData[dataLoopCnt] + data;
                }
            }
        }

    }
}
