/*
 * Static helpers behind the archive search. They turn "key:value;" text into dictionaries and
 * back, filter those dictionaries and map a caret position to a pair. They also build and fill the
 * two-column table of key and value labels, size a list view's column and empty a temp folder.
 * Search text flows through ParseData, then ParseValidKeys and ParseEmptyKeyData, and comes back
 * through SetTextboxText.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace Custom.Utils
{
    public static class ArchiveFunctions
    {
        /// <summary>
        /// Null or empty text gives an empty dictionary; empty pieces between ';' are skipped.
        /// </summary>
        public static Dictionary<string, string> ParseData(string str)
        {
            var retVal = new Dictionary<string, string>();
            if(!string.IsNullOrEmpty(str))
            {
                var arrData = str.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                if (arrData.Length >= 1)
                {
                    retVal = ParseData(arrData);
                }
            }                
            return retVal;
        }
        /// <summary>
        /// Each piece is split on ':' without empty parts: "From:a" gives From=a, "From:" gives
        /// From="", "word" gives ""=word, and ":word" gives word="". "a:b:c" and "::" are dropped.
        /// A repeated key keeps its last value, so only the last free-text piece survives.
        /// </summary>
        internal static Dictionary<string, string> ParseData(string[] arrData)
        {
            var retVal = new Dictionary<string, string>();
            string[] arrParams = null;
            foreach (var key in arrData)
            {
                arrParams = key.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                if (arrParams.Length == 1)
                {
                    if (key.Contains(":"))
                    {
                        retVal[arrParams[0]] = string.Empty;
                    }
                    else
                    {
                        retVal[string.Empty] = arrParams[0];
                    }
                }
                else if (arrParams.Length == 2)
                {
                    retVal[arrParams[0]] = arrParams[1];
                }
            }
            return retVal;
        }
        /// <summary>
        /// Keeps only the entries whose key is in lstKeys, looked up with dictData's comparer,
        /// which is case-sensitive for ParseData's output. A null or empty list gives an empty
        /// result, and a key listed twice makes Add throw ArgumentException.
        /// </summary>
        public static Dictionary<string, string> ParseValidKeys(Dictionary<string, string> dictData, List<string> lstKeys)
        {
            var retVal = new Dictionary<string, string>();
            if (lstKeys != null && lstKeys.Count > 0)
            {
                foreach (var key in lstKeys)
                {
                    if (dictData.ContainsKey(key))
                    {
                        retVal.Add(key, dictData[key]);
                    }
                }
            }
            return retVal;
        }
        public static string ParseEmptyKeyData(Dictionary<string, string> dictData)
        {
            if (!dictData.ContainsKey(string.Empty))
            {
                return "";
            }
            return dictData[string.Empty];
        }
        /// <summary>
        /// Walks the pairs in enumeration order, adding key length, value length and 2 for ':' and
        /// ';', and returns the value of the first pair whose end reaches the caret. With From=a
        /// and To=bc, From ends at 7 and To at 13, so caret 5 gives "a", 9 gives "bc" and 20 gives
        /// "".
        /// </summary>
        public static string GetDictValueAtCarretPos(int carretPos, Dictionary<string, string> dictData)
        {
            var current = 0;
            foreach (var key in dictData)
            {
                current += key.Key.Length + key.Value.Length + 2;//:;
                if (current >= carretPos)
                {
                    return key.Value;
                }
            }
            return string.Empty;
        }
        /// <summary>
        /// Same walk as GetDictValueAtCarretPos, returning the key instead.
        /// </summary>
        public static string GetDictKeyByCarretPos(int carretPos, Dictionary<string, string> dictData)
        {
            var current = 0;
            foreach (var key in dictData)
            {
                current += key.Key.Length + key.Value.Length + 2;//:;
                if (current >= carretPos)
                {
                    return key.Key;
                }
            }
            return string.Empty;
        }
        public static void RemoveEmptyValues(Dictionary<string, string> dictData)
        {
            // Only "" values are removed, not null ones; the matches are copied with ToList
            // because removing from a dictionary while enumerating it throws.
            if (dictData.ContainsValue(string.Empty))
            {
                foreach (var kvp in dictData.Where(kvp => kvp.Value == string.Empty).ToList())
                {
                    dictData.Remove(kvp.Key);
                }
            }
        }
        /// <summary>
        /// One row per entry, with a "Key:" label in column 0 and an empty value label in column 1.
        /// Row heights use integer division, so 4 rows get 25 percent each and 3 rows 33; an empty
        /// list adds no rows.
        /// </summary>
        public static void SetTableControls(TableLayoutPanel tableLayoutPanel, List<string> lstParams, EventHandler label_MouseEnter, EventHandler label_MouseLeave, EventHandler label_Click)
        {
            tableLayoutPanel.Controls.Clear();
            tableLayoutPanel.RowStyles.Clear();
            tableLayoutPanel.RowCount = lstParams.Count;
            for (int i = 0; i < lstParams.Count; i++)
            {
                tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100 / lstParams.Count));
                tableLayoutPanel.Controls.Add(GetLabel(String.Format("label_0{0}", i), String.Format("{0}:", lstParams[i]), label_MouseEnter, label_MouseLeave, label_Click), 0, i);
                tableLayoutPanel.Controls.Add(GetLabel(String.Format("label_1{0}", i), "", label_MouseEnter, label_MouseLeave, label_Click), 1, i);
            }
        }
        internal static Label GetLabel( string name, string text, EventHandler label_MouseEnter, EventHandler label_MouseLeave, EventHandler label_Click)
        {
            Label lbl = new Label();
            lbl.AutoSize = true;
            // Dock Fill with no margin or padding lets each label cover its whole cell, so hover
            // and click work anywhere in it.
            lbl.Dock = DockStyle.Fill;
            lbl.Name = name;
            lbl.Text = text;
            lbl.TextAlign = ContentAlignment.MiddleLeft;
            lbl.BackColor = Color.Transparent;
            lbl.Margin = new Padding(0);
            lbl.Padding = new Padding(0);
            lbl.MouseEnter += label_MouseEnter;
            lbl.MouseLeave += label_MouseLeave;
            lbl.Click += label_Click;
            return lbl;
        }
        public static void SetCurrentRow(TableLayoutPanel tableLayoutPanel1)
        {
            tableLayoutPanel1.Refresh();
        }
        public static void SetTableValues(TableLayoutPanel tableLayoutPanel1, string text="")
        {
            // Expects a Label in column 1 of every row, as SetTableControls builds; the default ""
            // clears them all.
            for (var row = 0; row < tableLayoutPanel1.RowCount; row++)
            {
                var label = tableLayoutPanel1.GetControlFromPosition(1, row) as Label;
                label.Text = text;
            }
        }
        /// <summary>
        /// Example: From=a and ""=w give "From:a;:w;", trimmed to "From:a;:w" when
        /// withLastSemicolon is false; an empty dictionary clears the box. The caret ends up after
        /// the text.
        /// </summary>
        public static void SetTextboxText(TextBox tb, Dictionary<string, string> dictData, bool withLastSemicolon)
        {
            var sb = new StringBuilder();
            foreach (var dict in dictData)
            {
                sb.AppendFormat("{0}:{1};", dict.Key, dict.Value);
            }
            tb.Text = sb.ToString();
            if (tb.Text.Length > 0)
            {
                tb.Text = withLastSemicolon ? tb.Text : tb.Text.Substring(0, tb.Text.Length - 1);
            }
            else
            {
                tb.Clear();
            }
            tb.SelectionStart = tb.Text.Length;
        }
        public static string GetDictValue(Dictionary<string, string> dictData, string key)
        {
            if (dictData.Count > 0 && dictData.ContainsKey(key))
            {
                return dictData[key];
            }
            return string.Empty;
        }
        public static void ResetListViewWidth(ListView lv)
        {
            // Leaves room for a vertical scrollbar plus 2 pixels, so no horizontal scrollbar
            // appears; a 400-pixel list with 17-pixel scrollbars gets a 381-pixel column.
            lv.Columns[0].Width = lv.Width - SystemInformation.VerticalScrollBarWidth - 2;
        }
        /// <summary>
        /// Each step has its own try, so a failure is logged and the next step still runs;
        /// CreateDirectory also succeeds when the folder was not removed.
        /// </summary>
        public static void ClearTempPath(string tempPath, Logger logger)
        {
            if (Directory.Exists(tempPath))
            {
                try
                {
                    var arrFiles = Directory.GetFiles(tempPath, "*.*", System.IO.SearchOption.AllDirectories);
                    foreach (var file in arrFiles)
                    {
                        System.IO.File.Delete(file);
                    }
                }
                catch (Exception ex)
                {
                    logger.Error(ex);
                }
                try
                {
                    System.IO.Directory.Delete(tempPath, true);
                }
                catch (Exception ex)
                {
                    logger.Error(ex);
                }
            }
            try
            {
                Directory.CreateDirectory(tempPath);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
    }
}
