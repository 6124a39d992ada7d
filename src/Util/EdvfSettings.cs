/*
 * Parses a text dump of display-style settings, in one of two layouts, into two 64-slot style
 * arrays, PrAttr and MrAttr, plus a single SeAttr. The constructor reads the format number from
 * the header, fills every slot with a default style, then passes the text to ReadV1 or ReadV2.
 * ReadV1 treats each line as a dotted member path with a value. ReadV2 walks nested brace blocks,
 * where ReadROOT, ReadAttr, ReadColorMapping and ReadColor each take lines through a shared index
 * up to their closing brace. EdvfAttrStyle holds one style.
 */
using System;
using System.Drawing;
using System.Runtime.Serialization.Formatters.Binary;
using Slb.Ocean.Geometry;

namespace TT.Util
{
	[Serializable]
	public class EdvfAttrStyle : ICloneable
	{
		public const int MAX_ATTRS = EdvfStyleSettings.FED_MAX_ATTR;

		/// <summary>
		/// Attribute indices the peer sends; 2 to 4 are the principal strains.
		/// </summary>
		public enum AttrTypes
		{
			a1Magnitude = 2, a2Magnitude = 3, a3Ratio = 4,
			sr1Magnitude = 5, sr3Ratio = 7,
			s1Magnitude = 8, s3Ratio = 10,
			p1Magnitude = 11, p3Direction = 13,
			bsMagnitude = 14, bePerp = 15
		}

		public int Symbol { get; set; }
		public int ScaleMode { get; set; }
		public float ScaleValue { get; set; }
		public int RadScaleMode { get; set; }
		public float RadScaleValue { get; set; }
		public int ColorMode { get; set; }
		public Color FixedColor { get; set; }
		public EdvfColorMapping BarColor { get; set; }

		/// <summary>
		/// Value members are copied directly; BarColor is cloned so the copy owns its map, and
		/// stays null when the source has none.
		/// </summary>
		public object Clone()
		{
			EdvfAttrStyle style = new EdvfAttrStyle();
			style.Symbol = this.Symbol;
			style.ScaleMode = this.ScaleMode;
			style.ScaleValue = this.ScaleValue;
			style.RadScaleMode = this.RadScaleMode;
			style.RadScaleValue = this.RadScaleValue;
			style.ColorMode = this.ColorMode;
			style.FixedColor = this.FixedColor;
			if (BarColor != null)
				style.BarColor = BarColor.Clone() as EdvfColorMapping;
			return style;
		}
	}

	[Serializable]
	public class EdvfStyleSettings
	{
		/// <summary>
		/// Splitting "int symbol = 3" with empty entries removed gives int, symbol and 3, the
		/// three-token shape every V2 reader expects.
		/// </summary>
		public readonly char[] SepV2 = new char[] { ' ', '\t', '=' };
		public const int FED_MAX_ATTR = 64;

		public int Version;
		public EdvfAttrStyle[] PrAttr { get; private set; }
		public EdvfAttrStyle[] MrAttr { get; private set; }
		public EdvfAttrStyle SeAttr { get; private set; }

		public EdvfStyleSettings(string ascii, int version)
		{
			int fileVersion = -1;
			// "Ascii-Struct-Dump-Version: 2\n" leaves " 2" between the colon and the first
			// newline, which Int32.TryParse reads as 2; a missing colon or newline leaves -1, and
			// the check below throws.
			if (ascii.StartsWith("Ascii-Struct-Dump-Version")) 
			{
				int tokenbegin = ascii.IndexOf(':');
				int tokenend = ascii.IndexOf('\n') ;
				if (tokenbegin != -1 && tokenend != -1)
					if (!Int32.TryParse(ascii.Substring(tokenbegin+1, tokenend-tokenbegin-1), 
						out fileVersion)) fileVersion = -1;
			}
			if (fileVersion < 1 || fileVersion > 2)
				throw new Exception("Invalid settings file");

			Version = version;
			// Filled before parsing, so members absent from the file keep defaults and the readers
			// never meet a null slot.
			PrAttr = CreateInitalizedArray();
			MrAttr = CreateInitalizedArray();
			SeAttr = new EdvfAttrStyle();
			
			switch (fileVersion) {
				case 1:
					ReadV1(ascii, version);
					break;
				case 2:
					ReadV2(ascii, version);
					break;
			}
		}

		private void ReadV2(string ascii, int version)
		{
			int idx = 0;
			while (true) 
			{
				// Skips lines until one starting "struct ROOT", such as "struct ROOT = {";
				// scanning goes on afterwards, so a later ROOT block is read into the same arrays.
				string line = GetNextLine(ascii, ref idx);
				if (line == null)
					break;
				string[] tokens = line.Split(SepV2, StringSplitOptions.RemoveEmptyEntries);
				if (tokens.Length == 3) 
				{
					if (tokens[0].Equals("struct") && tokens[1].Equals("ROOT")) 
						ReadROOT(ascii, ref idx);
				}
			}
		}

		/// <summary>
		/// For V2 ascii, expects to be invoked and be pointing at first line after the 
		/// opening brace
		/// </summary>
		private void ReadROOT(string ascii, ref int idx)
		{
			while (true) 
			{
				string line = GetNextLine(ascii, ref idx);
				if (line == null)
					break;
				string[] tokens = line.Split(SepV2, StringSplitOptions.RemoveEmptyEntries);
				if (tokens.Length == 3)
				{
					if (tokens[0].Equals("struct")) {
						// For "struct PrAttr[3] = {" the bracket number is a count, and the next
						// three element blocks fill slots 0 to 2; the count must not exceed
						// FED_MAX_ATTR, and zero or no bracket reads nothing.
						if (tokens[1].StartsWith("PrAttr") || tokens[1].StartsWith("MrAttr")) {
							int nStyles = GetArrayIdx(tokens[1]);
							if (nStyles > 0) {
								EdvfAttrStyle[] styles = tokens[1].StartsWith("PrAttr") ? PrAttr : MrAttr;
								for (int i = 0; i < nStyles; i++) {
									ReadAttr(ascii, ref idx, styles[i]);
								}
							}
						}
						else if (tokens[1].StartsWith("SeAttr")) {
							ReadAttr(ascii, ref idx, SeAttr);
						}
					}
				}
				else if (tokens.Length > 0 && tokens[0].Equals("}")) {
					// ROOT ends only on a line whose first token is exactly "}", while the inner
					// readers also stop on "},".
					break;
				}
			}
		}

		private void ReadAttr(string ascii, ref int idx, EdvfAttrStyle style)
		{
			while (true) 
			{
				string line = GetNextLine(ascii, ref idx);
				if (line == null)
					break;
				string[] tokens = line.Split(SepV2, StringSplitOptions.RemoveEmptyEntries);
				if (tokens.Length == 3) 
				{
					int i;
					float f;
					// Matched on the member name in the second token; an unparsable value keeps
					// the old one, and lines of other lengths, such as a lone brace, are passed
					// over. The colour readers take lines up to their own closing brace, and this
					// loop resumes after them.
					if (tokens[1].Equals("symbol") && Int32.TryParse(tokens[2], out i)) style.Symbol = i;
					else if (tokens[1].Equals("scale_mode") && Int32.TryParse(tokens[2], out i)) style.ScaleMode = i;
					else if (tokens[1].Equals("scale_value") && float.TryParse(tokens[2], out f)) style.ScaleValue = f;
					else if (tokens[1].Equals("radscale_mode") && Int32.TryParse(tokens[2], out i)) style.RadScaleMode = i;
					else if (tokens[1].Equals("radscale_value") && float.TryParse(tokens[2], out f)) style.RadScaleValue = f;
					else if (tokens[1].Equals("colour_mode") && Int32.TryParse(tokens[2], out i)) style.ColorMode = i;
					else if (tokens[1].Equals("fixed_colour")) style.FixedColor = ReadColor(ascii, ref idx);
					else if (tokens[1].Equals("bar_colour")) style.BarColor = ReadColorMapping(ascii, ref idx);
				}
				else if (tokens.Length > 0 && (tokens[0].Equals("}") || tokens[0].Equals("},"))) {
					break;
				}
			}
		}

		private EdvfColorMapping ReadColorMapping(string ascii, ref int idx)
		{
			EdvfColorMapping cmap = new EdvfColorMapping();
			while (true) 
			{
				string line = GetNextLine(ascii, ref idx);
				if (line == null)
					break;
				string[] tokens = line.Split(SepV2, StringSplitOptions.RemoveEmptyEntries);
				if (tokens.Length == 3) 
				{
					ushort us;
					short s;
					float f;
					// Starts from a fresh map of 256 default colours; "float c1_c2[2] = 0.5,2"
					// sets C1 and C2 only when there are exactly two comma parts.
					if (tokens[1].Equals("scale_mode") && UInt16.TryParse(tokens[2], out us))
						cmap.ScaleMode = us;
					else if (tokens[1].Equals("domain") && Int16.TryParse(tokens[2], out s))
						cmap.Domain = s;
					else if (tokens[1].StartsWith("c1_c2")) {
						string[] toks = tokens[2].Split(new char[] { ',' });
						if (toks.Length == 2) {
							if (float.TryParse(toks[0], out f))
								cmap.C1 = f;
							if (float.TryParse(toks[1], out f))
								cmap.C2 = f;
						}
					}
					else if (tokens[1].StartsWith("colour")) {
						// "colour[N]" announces N colour blocks, read into entries 0 to N-1; N
						// must not exceed BOGLU_NCMAP_COLRS.
						int nCols = GetArrayIdx(tokens[1]);
						if (nCols > 0) {
							for (int i = 0; i < nCols; i++)
								cmap.Colors[i] = ReadColor(ascii, ref idx);
						}
					}
				}
				else if (tokens.Length > 0 && (tokens[0].Equals("}") || tokens[0].Equals("},"))) {
					break;
				}
			}
			return cmap;
		}

		private Color ReadColor(string ascii, ref int idx)
		{
			Color col = new Color();
			while (true) 
			{
				string line = GetNextLine(ascii, ref idx);
				if (line == null)
					break;
				string[] tokens = line.Split(SepV2, StringSplitOptions.RemoveEmptyEntries);
				if (tokens.Length == 3) 
				{
					// Only the first three of four parts are used, so "int rgba[4] = 10,20,30,128"
					// gives opaque red 10, green 20, blue 30; Color.FromArgb throws outside 0 to
					// 255.
					if (tokens[1].StartsWith("rgba")) {
						string[] toks = tokens[2].Split(new char[] { ',' });
						if (toks.Length == 4) {
							int R,G,B;
							if (int.TryParse(toks[0], out R) && int.TryParse(toks[1], out G) && int.TryParse(toks[2], out B))
								col = Color.FromArgb(R, G, B);
						}
					}
				}
				else if (tokens.Length > 0 && (tokens[0].Equals("}") || tokens[0].Equals("},"))) {
					break;
				}
			}
			return col;
		}

		private string GetNextLine(string ascii, ref int idx)
		{
			string line = null;
			// Returns null once no newline remains, so trailing text without a final newline never
			// reaches the readers.
			int tokenend = ascii.IndexOf('\n', idx);
			if (tokenend != -1) {
				line = ascii.Substring(idx, tokenend - idx);
				idx = tokenend + 1;
			}
			return line;
		}

		private void ReadV1(string ascii, int version)
		{
			int tokenend;
			for (int pos = 0; true;)
			{
				tokenend = ascii.IndexOf('\n', pos);
				if (tokenend == -1)
					break;
				string line = ascii.Substring(pos, tokenend - pos);
				// Single-space split into a leading token, a dotted path and a value; "x
				// ROOT.PrAttr[3].symbol 5" sets PrAttr[3].Symbol to 5. Only PrAttr and MrAttr
				// paths are handled.
				string[] tokens = line.Split(new char[] {' '});
				if (tokens.Length >= 3) 
				{
					string[] names = tokens[1].Split(new char[] {'.'});
					if (names[0].Equals("ROOT")) 
					{
						if (names[1].StartsWith("PrAttr") || names[1].StartsWith("MrAttr")) 
						{
							int idx = GetArrayIdx(names[1]);
							if (idx >= 0 && idx <= FED_MAX_ATTR) 
							{
								EdvfAttrStyle style = names[1].StartsWith("PrAttr") ? PrAttr[idx] : MrAttr[idx];
								switch (names[2]) 
								{
									case "symbol": 
										{
											int v;
											if (int.TryParse(tokens[2], out v))
												style.Symbol = v;
											break;
										}												
									case "scale_mode": 
										{
											int v;
											if (int.TryParse(tokens[2], out v))
												style.ScaleMode = v;
											break;
										}
									case "scale_value":
										{
											float v;
											if (float.TryParse(tokens[2], out v))
												style.ScaleValue = v;
											break;
										}
									case "radscale_mode": 
										{
											int v;
											if (int.TryParse(tokens[2], out v))
												style.RadScaleMode = v;
											break;
										}
									case "radscale_value": 
										{
											float v;
											if (float.TryParse(tokens[2], out v))
												style.RadScaleValue = v;
											break;
										}
									case "colour_mode": 
										{
											int v;
											if (int.TryParse(tokens[2], out v))
												style.ColorMode = v;
											break;
										}
									case "fixed_colour": 
										{
											// In "ROOT.PrAttr[0].fixed_colour.rgba[1]" the rgba
											// index sits at path position 3, so the value replaces
											// green.
											style.FixedColor = UpdateColorRGBA(tokens, names, 3, style.FixedColor);
											break;
										}
									case "bar_colour":
										{
											if (style.BarColor == null)
												style.BarColor = new EdvfColorMapping();
											// The bracket suffix is dropped for the switch but
											// still read by GetArrayIdx, so "colour[5]" selects
											// case colour with entry 5.
											string memStr = names[3];
											int ioff = memStr.IndexOf('[');
											if (ioff != -1)
												memStr = memStr.Substring(0, ioff);
											switch (memStr) 
											{
												case "domain": 
													{
														short v;
														if (Int16.TryParse(tokens[2], out v))
															style.BarColor.Domain = v;
														break;
													}
												case "c1_c2": 
													{
														int i = GetArrayIdx(names[3]);
														if (i == 0 || i == 1) 
														{
															float v;
															if (float.TryParse(tokens[2], out v)) {
																if (i == 0) style.BarColor.C1 = v;
																else style.BarColor.C2 = v;
															}
														}
														break;
													}
												case "colour":
													{
														int i = GetArrayIdx(names[3]);
														if (i >= 0 && i <= EdvfColorMapping.BOGLU_NCMAP_COLRS) 
														{
															byte colVal;
															// Values outside 0 to 255 are skipped;
															// "...bar_colour.colour[5].rgba[2] 200" sets blue of
															// entry 5 to 200.
															if (Byte.TryParse(tokens[2], out colVal))
															{
																style.BarColor.Colors[i] = UpdateColorRGBA(tokens, names, 4, style.BarColor.Colors[i]);
															}
														}
														break;
													}
												case "scale_mode":
													{
														ushort v;
														if (UInt16.TryParse(tokens[2], out v))
															style.BarColor.ScaleMode = v;
														break;
													}
											}
											break;
										}
								}
							}
						}
					}
				}
				// As in GetNextLine, a last line without a newline is never processed.
				pos = tokenend + 1;
			}
		}

		/// <summary>
		/// Tokens is the line from ascii, memberTok is tokenized by period, 
		/// and rgbaIdx is the position in memberTok where the rgba array spec 
		/// is located
		/// </summary>
		private Color UpdateColorRGBA(string[] tokens, string[] memberTok, int rgbaIdx, Color inCol)
		{
			Color outCol = inCol;
			if (memberTok.Length > rgbaIdx) 
			{
				int i = GetArrayIdx(memberTok[rgbaIdx]);
				// Index 0 to 3 replaces red, green, blue or alpha and keeps the rest; a short
				// path, a bad index or a non-numeric value returns inCol unchanged.
				if (i >= 0 && i < 4) 
				{
					int v;
					if (int.TryParse(tokens[2], out v))
						outCol = Color.FromArgb(i==3 ? v : outCol.A, i==0 ? v : outCol.R, 
							i==1 ? v : outCol.G, i==2 ? v : outCol.B);
				}
			}
			return outCol;
		}

		/// <summary>
		/// If str is a structure member with an array index, the index is returned.
		/// Otherwise return -1
		/// </summary>
		private int GetArrayIdx(string str)
		{
			int idx = -1;
			int obrace = str.IndexOf('[');
			int ebrace = str.IndexOf(']');
			if (obrace != -1 && ebrace != -1) 
			{
				// "PrAttr[12]" gives 12; "symbol" gives -1, and "x[]" also gives -1 because the
				// empty text fails to parse.
				string sub = str.Substring(obrace+1, ebrace-obrace-1);
				if (!Int32.TryParse(sub, out idx))
					idx = -1;
			}
			return idx;
		}

		private EdvfAttrStyle[] CreateInitalizedArray() 
		{
			EdvfAttrStyle[] styles = new EdvfAttrStyle[FED_MAX_ATTR];
			for (int i = 0; i < styles.Length; i++)
				styles[i] = new EdvfAttrStyle();
			return styles;
		}
	}
}
