/*
 * Keeps exactly ten headline entries, each with a caption and a text and numbered 1 to 10, and
 * stores them in a sectioned UTF-8 text file. Save writes one data line per entry with a
 * zero-based index and quoted, backslash-escaped fields. Load resets the list and parses those
 * lines back, so both ends use the same index scheme.
 */
using System;
using System.IO;
using System.Collections.Generic;

using NORDELIX.Sys;

namespace NORDELIX.DL.Evaluation
{
	public class HeadLine
	{
		public int ID = -1;
		public string Caption = "";
		public string Text = "";

		#region {Constructor}
		public HeadLine() {}
		#endregion
	}

	public class HeadLines : List<HeadLine>
	{
		/// <summary>
		/// Rebuilds the ten entries with IDs 1 to 10 and empty texts.
		/// </summary>
		private void Init()
		{
			Clear(); 
			for (int i = 0; i < 10; ++i)
			{
				Add(new HeadLine(){ID = i + 1});
			}
		}
		/// <summary>
		/// Pads or cuts the list to ten entries and renumbers them 1 to 10.
		/// </summary>
		public void Validate()
		{
			while (Count < 10)
			{
				Add(new HeadLine());
			}
			if (Count > 10)
			{
				RemoveRange(10, Count - 10);
			}
			for (int i = 0; i < Count; ++i)
			{
				this[i].ID = i + 1;
			}
		}

		#region {Constructor}
		public HeadLines()
		{
			Init();
		}
		#endregion

		#region [Public Methods]
		public void Reset()
		{
			Init();
		}
		/// <summary>
		/// Validates the source first, which may change it, so that ten entries can be read; a null
		/// source leaves ten empty entries.
		/// </summary>
		public void CopyFrom(HeadLines source)
		{
			Init();
			if (source != null)
			{
				source.Validate();
				for (int i = 0; i < 10; ++i)
				{
					this[i].ID = i + 1;
					this[i].Caption = source[i].Caption;
					this[i].Text = source[i].Text;
				}
			}
		}
		/// <summary>
		/// The index is zero-based; an out-of-range index gives an empty string here, and the
		/// setters ignore it.
		/// </summary>
		public string GetCaption(int index)
		{
			if ((index < 0) || (index >= Count))
			{
				return "";
			}
			return this[index].Caption;
		}
		public void SetCaption(int index, string value)
		{
			if ((index >= 0) && (index < Count))
			{
				this[index].Caption = value;
			}
		}
		public string GetText(int index)
		{
			if ((index < 0) || (index >= Count))
			{
				return "";
			}
			return this[index].Text;
		}
		public void SetText(int index, string value)
		{
			if ((index >= 0) && (index < Count))
			{
				this[index].Text = value;
			}
		}
		public void SetHeadLine(int index, string caption, string text)
		{
			if ((index >= 0) && (index < Count))
			{
				this[index].Caption = caption;
				this[index].Text = text;
			}
		}
		/// <summary>
		/// An unreadable file returns false and leaves the entries as they were. Otherwise the
		/// entries are reset and only lines between [DATA] and [/DATA] are parsed, and the method
		/// returns true even if none are found.
		/// </summary>
		public bool Load(string path)
		{
			string[] lines;
			try
			{
				lines = File.ReadAllLines(path, System.Text.Encoding.UTF8);
			}
			catch
			{
				lines = null;
			}
			if (lines == null)
			{
				return false;
			}
			Reset();
			bool indata = false;
			foreach (string line in lines)
			{
				string lt = line.Trim();
				if (String.Compare(lt, "[/DATA]") == 0)
				{
					indata = false;
				}
				else if (String.Compare(lt, "[DATA]") == 0)
				{
					indata = true;
				}
				else if (indata)
				{
					InterpretDataLine(lt);
				}
			}
			return true;
		}
		/// <summary>
		/// Expects index;"caption";"text"; and skips lines without a numeric index before the first
		/// semicolon. For 3;"Ab";"Cd"; the index is 3, the caption Ab ends at the closing quote,
		/// the following semicolon is skipped, and the text Cd is read.
		/// </summary>
		private void InterpretDataLine(string line)
		{
			if (String.IsNullOrWhiteSpace(line))
			{
				return;
			}
			int p;
			int id = -1;
			p = line.IndexOf(';');
			if (p >= 0)
			{
				id = Text.SysStrToInt(line.Substring(0, p), -1);
				line = line.Substring(p + 1);
			}
			if (id < 0)
			{
				return;
			}
			string caption = ExtractDataText(line, out p);
			line = (p < line.Length) ? line.Substring(p + 1) : "";
			string text = ExtractDataText(line, out p);
			// The index is zero-based, matching Save, so out-of-range numbers are dropped by
			// SetHeadLine.
			SetHeadLine(id, caption, text);
		}
		/// <summary>
		/// Reads an optionally quoted field up to the closing quote and leaves p just after it. A
		/// backslash before a quote or a backslash yields that character, and before anything else
		/// it is kept. Without a closing quote the rest of the line is taken.
		/// </summary>
		private static string ExtractDataText(string line, out int p)
		{
			string result = "";
			p = 0;
			if (line.StartsWith("\""))
			{
				++p;
			}
			while (p < line.Length)
			{
				if (line[p] == '\\')
				{
					if ((p + 1 < line.Length) && ((line[p+1] == '"') || (line[p+1] == '\\')))
					{
						++p;
					}
					result += line[p];
					++p;
					continue;
				}
				if (line[p] == '"')
				{
					++p;
					break;
				}
				result += line[p];
				++p;
			}
			return result;
		}
		/// <summary>
		/// Returns false if the file cannot be written.
		/// </summary>
		public bool Save(string path)
		{
			var lines = new List<string>()
			{
				"[FILE]",
				"Version=1",
				"SubVersion=1",
				"[/FILE]",
				"",
                "[DATAINFO]",
                "FieldCount=10",
                "[/DATAINFO]",
                ""
			};
			lines.Add("[DATA]");
			for (int h = 0; h < Count; ++h)
			{
				var hl = this[h];
				var line = h.ToString() + ";";
				line += "\"" + ValidateDataText(hl.Caption) + "\";";
				line += "\"" + ValidateDataText(hl.Text) + "\";";
				lines.Add(line);
			}
			lines.Add("[/DATA]");
			try
			{
				File.WriteAllLines(path, lines.ToArray(), System.Text.Encoding.UTF8);
				return true;
			}
			catch
			{}
			return false;
		}
		/// <summary>
		/// Escapes quotes and backslashes so ExtractDataText can read them back; null becomes an
		/// empty string.
		/// </summary>
		private static string ValidateDataText(string text)
		{
			if (String.IsNullOrEmpty(text))
			{
				return "";
			}
			string result = "";
			for (int p = 0; p < text.Length; ++p)
			{
				if (text[p] == '"')
				{
					result += "\\\"";
				}
				else if (text[p] == '\\')
				{
					result += "\\\\";
				}
				else
				{
					result += text[p];
				}
			}
			return result;
		}
		#endregion
	}
}
