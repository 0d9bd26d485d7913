using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace FH2Launcher
{
    //  The conFile represents an entire Forgotten Hope configuration file. We
    //  load the whole file into memory (this introduces a significant amount of
    //  overhead, but allows us to perform all the necessary operations on config
    //  files).
    public class ConFile
    {
        /// <summary>
        /// Path used for loading and by Save(), which rewrites this same file.
        /// </summary>
        public string FilePath;
        /// <summary>
        /// Insertion anchor: InsertLine() places a new line right after it and then moves it to
        /// that line, so consecutive inserts keep their call order.
        /// </summary>
        public ConLine CurrentLine;
        public List<ConLine> Lines;
        /// <summary>
        /// Save() writes only when this is set. Every edit sets it, and so does dropping an
        /// unparsable line while loading, so the next Save() removes such lines from disk.
        /// </summary>
        public bool IsModified;

        //  Configs don't specify their encoding, enforce the default codepage.
        //  (Actually we would like to know the encodings used by the config files created by
        //  external config editors, but there is no portable way to obtain those corectly).
        static Encoding GetDefaultEncoding()
        {
            return Encoding.GetEncoding(1252);
        }

        //  Construct a conFile object associated with the given config file.
        public ConFile(string conPath, bool failIfNotExist = true)
        {
            this.FilePath = conPath;
            this.IsModified = false;
            this.Lines = new List<ConLine>();

            //  Attempt to load the table of lines from a file. A valid configuration
            //  file will be largely composed of valid lines, so only mark the file
            //  as modified when a line turns out invalid. We'll still be able to load
            //  whatever lines are valid.
            if (failIfNotExist || File.Exists(conPath)) {
                // With failIfNotExist true, a missing file throws from the StreamReader; with
                // false, the object starts with no lines.
                using (StreamReader streamReader = new StreamReader(conPath, GetDefaultEncoding())) {
                    string str;
                    int lineNum = 0;
                    // Passed by ref from line to line so a block comment opened on one line still
                    // applies to the following ones.
                    bool isBlockComment = false;
                    while ((str = streamReader.ReadLine()) != null) {
                        ++lineNum;
                        try {
                            ConLine conLine = new ConLine(this, str, ref isBlockComment);
                            this.Lines.Add(conLine);
                        }
                        catch (ConException) {
                            // The bad line is never added to Lines, so it is not written back.
                            this.IsModified = true;
                            continue;
                        }
                    }
                }
            }

            //  If we managed to load at least one line, mark the last one as current.
            if (Lines.Count > 0)
            {
                // Starting at the last line makes InsertLine() append to the end of the loaded
                // file.
                this.CurrentLine = this.Lines.Last();
            } else {
                this.CurrentLine = null;
            }
        }

        //  Save any changes made to the configuration file. Throws an exception
        //  if the file cannot be written to.
        public void Save()
        {
            if (!IsModified)
                return;

            // Called before opening the file for writing, which fails on a read-only file.
            FH2Common.PathHelper.RemoveFileReadOnlyFlag(FilePath);

            // append is false, so the whole file is replaced; deleted lines are just left out.
            using (StreamWriter stream = new StreamWriter(FilePath, false, GetDefaultEncoding()))
            {
                foreach (ConLine line in Lines)
                    if (line.Type != ConLineType.Deleted)
                        stream.WriteLine(line.Text);

                stream.Close();
            }

            // Reached only after a successful write; if writing throws, the object stays modified
            // and a later Save() tries again.
            IsModified = false;
        }

        //  Get the last ConLine, or null if there are no ConLines.
        public ConLine LastLine
        {
            get
            {
                if (Lines.Count == 0)
                    return null;

                return Lines[Lines.Count-1];
            }
        }

        //  Mark the selected configuration line as deleted. Configuration lines are
        //  not actually removed from RAM.
        public void DeleteLine(ConLine line)
        {
            // The line stays in Lines so indexes and CurrentLine remain valid. Its type no longer
            // matches the OtherCode or Flow filters, so lookups skip it and Save() omits it.
            line.Type = ConLineType.Deleted;
            this.IsModified = true;
        }

        // Mark all ConLines as deleted.
        public void DeleteAllLines()
        {
            foreach (ConLine line in Lines)
                line.Type = ConLineType.Deleted;

            IsModified = true;
        }

        // Mark multiple ConLines in the specified range as deleted.
        public void DeleteLines(ConLine line_start, ConLine line_end)
        {
            // All three checks run before anything is marked, so bad arguments leave every line
            // untouched.
            int start = Lines.IndexOf(line_start);
            if (start < 0)
                throw new Exception("line_start doesn't belong to the reader.");
            int end = Lines.IndexOf(line_end);
            if (end < 0)
                throw new Exception("line_end doesn't belong to the reader.");
            if (end < start)
                throw new Exception("line_end goes before line_start.");

            // Mark lines inclusively.
            for (int i = start; i <= end; i++)
                DeleteLine(Lines[i]);
        }

        //  Mark all lines that begin with the specified keyword as deleted.
        public void DeleteOptionLines(string op)
        {
            // Only line types change, not Lines itself, so enumerating the live query while
            // deleting stays valid.
            foreach (ConLine line in GetOptionLines(op))
                DeleteLine(line);
        }

        //  Insert a new line containing the provided text to the configuration
        //  file.
        public void InsertLine(string format, params object[] args)
        {
            int insertionPos;
            // Null, or a CurrentLine that is not in Lines (IndexOf gives -1), both insert at the
            // top.
            if (CurrentLine == null)
                insertionPos = 0;
            else
                insertionPos = Lines.IndexOf(CurrentLine) + 1;

            // The text goes through string.Format, so literal braces in it must be doubled.
            ConLine newLine = new ConLine(this, string.Format(format, args));
            Lines.Insert(insertionPos, newLine);

            CurrentLine = newLine;

            IsModified = true;
        }

        //  Returns all the ConLines with code beginning with the specified option
        //  statement.
        public IEnumerable<ConLine> GetOptionLines(string op)
        {
            // Deferred query: it is re-evaluated each time it is enumerated and sees later changes
            // to Lines.
            return Lines.Where(line => line.IsType(ConLineType.OtherCode) && line.WordIs(0, op));
        }

        public IEnumerable<ConLine> GetOptionLines(string op, int wordsCount)
        {
            // Example: with wordsCount 2, 'op 1' matches but 'op 1 2' does not.
            return Lines.Where(line => line.IsType(ConLineType.OtherCode) && line.WordIs(0, op) && line.WordCount == wordsCount);
        }

        //  Attempt to return the string value of the specified option. If the
        //  option is not specified or misspecified, return the default value.
        public string GetStrOption(string op, string default_value = null)
        {
            string value = default_value;

            // The last line with a second word wins; a bare keyword line is ignored. Example: 'op
            // 1' then 'op 2' yields "2".
            foreach (ConLine line in GetOptionLines(op))
            {
                string v = line.TryGetWord(1);
                if (v != null)
                    value = v;
            }

            return value;
        }

        //  Returns true if we can successfully extract an integer value from
        //  the specified option.
        public bool TryGetIntOption(string op, out int value)
        {
            value = 0;
            string strVal = GetStrOption(op);
            if (strVal == null)
                return false;

            // Only parse and overflow failures map to false; any other exception from the
            // conversion propagates.
            try {
                value = FH2Common.StrUtils.ToInt(strVal);
            } catch (FormatException) {
                return false;
            } catch(OverflowException) {
                return false;
            }
            return true;
        }

        //  Get the integer value of the specified option.
        public int GetIntOption(string op, int default_value)
        {
            if (TryGetIntOption(op, out int value))
                return value;

            return default_value;
        }

        //  Get the integer value of the specified option, constrained within the
        //  set of allowed values.
        public int GetIntOption(string op, int default_value, int min_value, int max_value)
        {
            int value = GetIntOption(op, default_value);

            // The default is clamped too. Example: range 0 to 3 with a stored 7 returns 3.
            if (value < min_value)
                value = min_value;
            else if (value > max_value)
                value = max_value;

            return value;
        }

        //  Returns true if we can successfully extract an decimal value from
        //  the specified option.
        public bool TryGetDecOption(string op, out decimal value)
        {
            value = 0;
            string strVal = GetStrOption(op);
            if (strVal == null)
                return false;

            try {
                value = FH2Common.StrUtils.ToDecimal(strVal);
            } catch (FormatException) {
                return false;
            } catch (OverflowException) {
                return false;
            }
            return true;
        }

        //  Get the decimal value of the specified option.
        public decimal GetDecOption(string op, decimal default_value)
        {
            if (TryGetDecOption(op, out decimal value))
                return value;

            return default_value;
        }

        //  Get the decimal value of the specified option, constrained within the
        //  set of allowed values.
        public decimal GetDecOption(string op, decimal default_value, decimal min_value, decimal max_value)
        {
            decimal value = GetDecOption(op, default_value);

            if (value < min_value)
                value = min_value;
            else if (value > max_value)
                value = max_value;

            return value;
        }

        //  Returns true if we can successfully extract a boolean value from
        //  the specified option.
        public bool TryGetBoolOption(string op, out bool value)
        {
            value = false;
            string strVal = GetStrOption(op);
            if (strVal == null)
                return false;

            // Only the exact strings "1" and "0" count; "true" or "01" fail and fall back to the
            // default.
            switch (strVal)
            {
                case "1": value = true; break;
                case "0": break;
                default: return false;
            }
            return true;
        }

        //  Get the boolean value of the specified option.
        public bool GetBoolOption(string op, bool default_value)
        {
            if (TryGetBoolOption(op, out bool value))
                return value;

            return default_value;
        }

        //  Change the value of the last uncommented option specified, by changing
        //  the value of the second word on the line. If the option is not already
        //  defined, a new option line is added and set. Always sets to text type.
        public void SetStrOption(string op, string value, bool force_quotes = false)
        {
            // Only two-word lines are candidates: 'op a b' is ignored, and a new line is inserted
            // instead.
            IEnumerable<ConLine> allLines = GetOptionLines(op, 2);

            if (allLines.Count() > 0)
            {
                // Only the last matching line changes; earlier lines for the same option keep
                // their old values.
                allLines.Last().SetWord(1, value, force_quotes);
            }
            else
            {
                // A new line goes after CurrentLine, not next to other lines for this option.
                if (ConWord.GetQuoteFlag(value, force_quotes))
                    InsertLine("{0} \"{1}\"", op, value);
                else
                    InsertLine("{0} {1}", op, value);
            }
        }

        //  Set the specified option to an integer value (see SetStrOption()).
        public void SetIntOption(string op, int value)
        {
            SetStrOption(op, FH2Common.StrUtils.ToStr(value));
        }

        //  Set the specified option to a boolean value (see SetStrOption()).
        public void SetBoolOption(string op, bool value)
        {
            SetStrOption(op, value ? "1" : "0");
        }

        //  Set the specified option to a decimal value (see SetStrOption()).
        public void SetDecOption(string op, decimal value)
        {
            SetStrOption(op, FH2Common.StrUtils.ToStr(value));
        }

        // Does the same job as SetStrOption(), but for 'const <constant_name> = <value>'
        public void SetStrConstant(string name, string value, bool force_quotes = false)
        {
            IEnumerable<ConLine> constantLines = Lines.Where(line => line.IsType(ConLineType.Flow)
                && line.WordIs(0, "const") && line.WordCount > 1 && line.WordIs(1, name));

            // This is slightly different from SetStrOption(), since we're deleting
            // all constant lines with the same name *below* the new line to avoid confusing/overriding
            // from developers.
            ConLine currentLine = null;
            // Keeps the first line already reading 'const name = value' and deletes every other
            // const line for the name, whether before or after it. Example: 'const x = 1' then
            // 'const x = 2', set to 2: the first is deleted, the second kept unchanged.
            foreach (ConLine line in constantLines)
            {
                if (currentLine == null && line.WordCount==4 && line.WordIs(2, "=") && line.WordIs(3, value))
                    currentLine = line;
                else
                    DeleteLine(line);
            }

            // No line held the value, so all old ones are now deleted and a fresh line is inserted
            // at CurrentLine.
            if (currentLine == null)
            {
                if (ConWord.GetQuoteFlag(value, force_quotes))
                    InsertLine("const {0} = \"{1}\"", name, value);
                else
                    InsertLine("const {0} = {1}", name, value);
            }
        }

        //  Set the specified constant to an integer value (see SetStrConstant()).
        public void SetIntConstant(string name, int value)
        {
            SetStrConstant(name, FH2Common.StrUtils.ToStr(value));
        }

        //  Set the specified constant to a boolean value (see SetStrConstant()).
        public void SetBoolConstant(string name, bool value)
        {
            SetStrConstant(name, value ? "1" : "0");
        }

        //  Set the specified constant to a decimal value (see SetStrConstant()).
        public void SetDecConstant(string name, decimal value)
        {
            SetStrConstant(name, FH2Common.StrUtils.ToStr(value));
        }

        //  Attempt to return the string value of the specified variable. If the
        //  variable is not specified or misspecified, return the default value.
        public string GetStrVariable(string var, string default_value = null)
        {
            string value = default_value;

            // Matches 'name = value' lines: the first word must be the name and the second '='. A
            // 'var name = value' line starts with 'var' and is not found here. The last match
            // wins.
            foreach (ConLine line in GetOptionLines(var))
            {
                string v = line.TryGetWord(2);
                if (v != null && line.TryGetWord(1) == "=")
                    value = v;
            }

            return value;
        }

        //  Returns true if we can successfully extract a boolean value from
        //  the specified variable.
        public bool TryGetBoolVariable(string var, out bool value)
        {
            value = false;
            string strVal = GetStrVariable(var);
            if (strVal == null)
                return false;

            switch (strVal)
            {
                case "1": value = true; break;
                case "0": break;
                default: return false;
            }
            return true;
        }

        //  Get the boolean value of the specified variable.
        public bool GetBoolVariable(string var, bool default_value)
        {
            if (TryGetBoolVariable(var, out bool value))
                return value;

            return default_value;
        }

        //  Returns true if we can successfully extract a integer value from
        //  the specified variable.
        public bool TryGetIntVariable(string op, out int value)
        {
            value = 0;
            string strVal = GetStrVariable(op);
            if (strVal == null)
                return false;

            try {
                value = FH2Common.StrUtils.ToInt(strVal);
            } catch (FormatException) {
                return false;
            } catch (OverflowException) {
                return false;
            }
            return true;
        }

        //  Get the integer value of the specified variable.
        public int GetIntVariable(string op, int default_value)
        {
            if (TryGetIntVariable(op, out int value))
                return value;

            return default_value;
        }

        //  Get the integer value of the specified variable, constrained within the
        //  set of allowed values.
        public int GetIntVariable(string op, int default_value, int min_value, int max_value)
        {
            int value = GetIntVariable(op, default_value);

            if (value < min_value)
                value = min_value;
            else if (value > max_value)
                value = max_value;

            return value;
        }

        // Does the same job as SetStrOption(), but for 'var <variable_name> = <value>'
        public void SetStrVariable(string name, string value, bool force_quotes = false, bool declaration = true)
        {
            // declaration true looks for four-word 'var name = value' Flow lines; false looks for
            // three-word 'name = value' OtherCode lines, so the word indexes below shift by one.
            IEnumerable<ConLine> constantLines;
            // If declaring the variable using "var", skip other non-declared lines with the same name.
            if (declaration)
                constantLines = Lines.Where(line => line.IsType(ConLineType.Flow)
                && line.WordIs(0, "var") && line.WordCount > 1 && line.WordIs(1, name));
            else
                constantLines = Lines.Where(line => line.IsType(ConLineType.OtherCode)
                && line.WordIs(0, name) && line.WordCount > 1);

            // This is slightly different from SetStrOption(), since we're deleting
            // all constant lines with the same name *below* the new line to avoid confusing/overriding
            // from developers.
            ConLine currentLine = null;
            // Same rule as SetStrConstant(): the first line already holding the value survives,
            // and all others for the name are deleted.
            foreach (ConLine line in constantLines)
            {
                if (currentLine == null && line.WordCount == (declaration?4:3)
                && line.WordIs(declaration?2:1, "=") && line.WordIs(declaration?3:2, value))
                    currentLine = line;
                else
                    DeleteLine(line);
            }

            if (currentLine == null)
            {
                if (ConWord.GetQuoteFlag(value, force_quotes))
                    if (declaration)
                        InsertLine("var {0} = \"{1}\"", name, value);
                    else
                        InsertLine("{0} = \"{1}\"", name, value);
                else
                    if (declaration)
                    InsertLine("var {0} = {1}", name, value);
                else
                    InsertLine("{0} = {1}", name, value);
            }
        }

        //  Set the specified variable to an integer value (see SetStrVariable()).
        public void SetIntVariable(string name, int value, bool declaration = true)
        {
            // force_quotes is false here; quoting is left to ConWord.GetQuoteFlag.
            SetStrVariable(name, FH2Common.StrUtils.ToStr(value), false, declaration);
        }

        //  Set the specified variable to a boolean value (see SetStrVariable()).
        public void SetBoolVariable(string name, bool value, bool declaration = true)
        {
            SetStrVariable(name, value ? "1" : "0", false, declaration);
        }

        //  Set the specified variable to a decimal value (see SetStrVariable()).
        public void SetDecVariable(string name, decimal value, bool declaration = true)
        {
            SetStrVariable(name, FH2Common.StrUtils.ToStr(value), false, declaration);
        }
    }
}
