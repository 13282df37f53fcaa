/*
 * Parses a JSON array of flat objects, split across string buffers, into per-entry clsJsonElement
 * arrays that record where each value lies; GetValue cuts and unescapes the text later. Field
 * names get indexes as they are met, or are read as numbers written in by ReplaceRawFieldNames
 * after FieldNumber registration. Buffers are parsed at once, held in memory through CacheBuffers,
 * or written to numbered files through CacheBuffer; in the last two cases GetEntry parses one
 * buffer whenever the index passes the loaded entries, so indexes must rise from zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows.Forms;

namespace PDAClient {
	public class clsJsonParse {
		/// <summary>
		/// When set, CleanEntry nulls entries and GetValue nulls buffers already passed, so each
		/// value can be read only once, in order.
		/// </summary>
		protected bool bAutoClean;
		private int bufferBase;
		private int _CacheCount;
		private int _cFieldCount;
		private List<string> _buffers = new List<string>();
		private List<string> _cachedBuffers = new List<string>();
		private int _entryCount;
		private Dictionary<string, int> _fields = new Dictionary<string, int>();
		private Dictionary<string, int> _fieldsRaw = new Dictionary<string, int>();
		private List<clsJsonElement[]> _entries = new List<clsJsonElement[]>();
		private int entriesBase;
		private string vBuffer;
		private short vBufnum;
		private bool bUseFieldNumbers;
		private bool bBuffersCopasetic;
		private System.IO.FileStream _fileStream;
		private StreamWriter _streamWriter;
		private StreamReader _streamReader;


		public clsJsonParse() {
		}
		/// <summary>
		/// parseBuffers must only be called once per object, so we make it part of the constructor.
		/// </summary>
		/// <param name="buffers"></param>
		/// <param name="fieldCnt"></param>
		public clsJsonParse(List<string> buffers, int fieldCnt) {
			if (_buffers.Count == 0) {
				ParseBuffers(buffers, fieldCnt, true);
			}
		}
		~clsJsonParse() {
			if (_streamWriter != null) {
				_streamWriter.Close();
				_streamWriter.Dispose();
			}
			if (_streamReader != null) {
				_streamReader.Close();
				_streamReader.Dispose();
			}
			if(_fileStream != null) {
				_fileStream.Close();
				_fileStream.Dispose();
			}
		}

		/// <summary>
		/// Registers a quoted raw name such as "\"Name\"" under the next free index, and registers
		/// its unquoted form under the same index for GetValue; a repeated name keeps its first
		/// index. Setting bUseFieldNumbers makes ParseBuffers read names as integers, so these
		/// calls must come before ReplaceRawFieldNames and parsing.
		/// </summary>
		public int FieldNumber (string rawName) {
			bUseFieldNumbers = true;
			if (!_fieldsRaw.ContainsKey(rawName)) {
				int fNum = _fields.Count;
				_fieldsRaw.Add(rawName, fNum);
				_fields.Add(parseString(rawName), fNum);
			}
			return _fieldsRaw[rawName];
		}

		/// <summary>
		/// Appends one buffer as a line of the cache files, 100 buffers per file: buffers 0 to 99
		/// go to file 1 and 100 to 199 to file 2. Each buffer must hold no line break, since it is
		/// read back with one ReadLine.
		/// </summary>
		public void CacheBuffer(string buffer) {
			if (_streamWriter == null) {
				bufferBase = 0;
				_CacheCount = 1;
				OpenCacheFileForWriting(CacheFilePath(bufferBase));
			} else {
				int oldCfn = CacheFileNumber(bufferBase);
				bufferBase += 1;
				_CacheCount += 1;
				if (CacheFileNumber(bufferBase) != oldCfn) {
					OpenCacheFileForWriting(CacheFilePath(bufferBase));
				}
			}
			_streamWriter.WriteLine(buffer);
			_streamWriter.Flush();
			_fileStream.Flush();
		}
		/// <summary>
		/// Reads buffers back in the order they were written, resetting bufferBase on the first
		/// read; on crossing into the next file it opens that file and deletes the one just
		/// finished.
		/// </summary>
		private string GetCachedBuffer() {
			if (_streamReader == null) {
				bufferBase = 0;
				OpenCacheFileForReading(CacheFilePath(bufferBase));
			} else {
				int oldCfn = CacheFileNumber(bufferBase);
				string oldPath = CacheFilePath(bufferBase);
				bufferBase += 1;
				if (CacheFileNumber(bufferBase) != oldCfn) {
					OpenCacheFileForReading(CacheFilePath(bufferBase));
					System.IO.File.Delete(oldPath);
				}
			}
			return _streamReader.ReadLine();
		}
		private void OpenCacheFileForWriting(string path) {
			CloseCache();
			if (System.IO.File.Exists(path)) {
				System.IO.File.Delete(path);
			}
			using (_fileStream = File.Create(path)) ;
			_fileStream = File.OpenWrite(path);
			_streamWriter = new StreamWriter(_fileStream);
		}
		private void OpenCacheFileForReading(string path) {
			CloseCache();
			_fileStream = File.OpenRead(path);
			_streamReader = new StreamReader(_fileStream);
		}
		public void CloseCache() {
			if (_streamWriter != null) {
				_streamWriter.Close();
			}
			if (_streamReader != null) {
				_streamReader.Close();
			}
			if (_fileStream != null) {
				_fileStream.Close();
			}
		}

		/// <summary>
		/// When the index passes the loaded entries, loads exactly one more buffer, from file if a
		/// cache stream exists or else from _cachedBuffers, parses it, and advances entriesBase. If
		/// buffer 0 held 50 entries, index 50 sets entriesBase to 50, parses buffer 1 and returns
		/// its local entry 0.
		/// </summary>
		public clsJsonElement[] GetEntry (int index) {
			if (index == 0) {
				bufferBase = 0;
			}
			if (index >= _entries.Count + entriesBase) {
				List<string> tmpBuffers = new List<string>();
				if (_fileStream != null) {
					tmpBuffers.Add(GetCachedBuffer());
					entriesBase += _entries.Count;
					ParseBuffers(tmpBuffers, _cFieldCount, true);
				} else {
					tmpBuffers.Add(_cachedBuffers[bufferBase]);
					_cachedBuffers[bufferBase] = null;
					entriesBase += _entries.Count;
					ParseBuffers(tmpBuffers, _cFieldCount, true);
					bufferBase += 1;
				}
				vBuffer = _buffers[0];
			}
			return _entries[index - entriesBase];
		}

		public int CacheCount {
			get {
				if (_CacheCount == 0 && _cachedBuffers.Count > 0) {
					_CacheCount = _cachedBuffers.Count;
				}
				return _CacheCount;
			}
			set { _CacheCount = value; }
		}
		private int CacheFileNumber (int bufnum) {
			return (bufnum + 100) / 100;
		}
		private string CacheFilePath (int bufnum) {
			return HHSUtils2.GetDataPath() + "jsoncache" + CacheFileNumber(bufnum).ToString() + ".jso";
		}
		/// <summary>
		/// In cached mode values are read from the vBuffer that GetEntry set, so only the
		/// non-cached path swaps in the padded buffer for the element's bufnum.
		/// </summary>
		private void SetValueBuffers (short bufnum) {
			if (CacheCount > 0) {
				vBufnum = 0;
			} else {

				if (bufnum != vBufnum) {
					vBufnum = bufnum;
					vBuffer = PaddedBuffer(bufnum);
				}
			}
		}

		public int EntryCount {
			get {
				// Zero means unset, so the count falls back to the parsed entries;
				// ReplaceRawFieldNames adds to it instead.
				if(_entryCount == 0) {
					_entryCount = _entries.Count;
				}
				return _entryCount;
			}
			set { _entryCount = value; }
		}

		public void CleanEntry (int index) {
			// Acts only while the first batch is loaded, where the index equals the local
			// position.
			if (bAutoClean && entriesBase <= 0) {
				_entries[index] = null;
			}
		}
		/// <summary>
		/// Counts entries and rewrites registered names as numbers. For [{"Name":"A"},{"Name":"B"}]
		/// with Name as field 1, one is added for the non-empty buffer and one for each "},",
		/// giving 2, and the text becomes [{1:"A"},{1:"B"}]. The counts add up over successive
		/// buffers.
		/// </summary>
		public string ReplaceRawFieldNames (string buffer) {
			int ix = buffer.IndexOf("},");
			if (buffer != "" && buffer != "[]") {
				//start with the buffer and keep parsing to check for more entries as well as parse out the field names
				_entryCount += 1;
			}
			while (ix > 0) {
				_entryCount += 1;
				ix = buffer.IndexOf("},", ix + 1);
			}
			for (int ix2 = 0; ix2 < _fieldsRaw.Count; ix2++) {
				string name = _fieldsRaw.Keys.ElementAt(ix2);
				buffer = buffer.Replace(_fieldsRaw.Keys.ElementAt(ix2), _fieldsRaw.Values.ElementAt(ix2).ToString());
			}
			return buffer;
		}
		/// <summary>
		/// Stores the buffers for GetEntry to parse one at a time; nothing is parsed here.
		/// </summary>
		public void CacheBuffers (List<string> buffers, int fieldCnt, bool buffersCopasetic) {
			bBuffersCopasetic = buffersCopasetic;
			_cFieldCount = fieldCnt;
			_cachedBuffers = buffers;
		}

		/// <summary>
		/// Finds each '{', gives the entry fieldCnt empty elements, then reads a name, ':', a value
		/// and a ',' or '}' in turn, storing each value's buffer number, start and length rather
		/// than its text. A malformed step ends parsing and keeps the entries found so far. No
		/// whitespace is skipped before a name.
		/// </summary>
		public void ParseBuffers (List<string> buffers, int fieldCnt, bool buffersCopasetic) {
			bBuffersCopasetic = buffersCopasetic;
			_buffers = buffers;
			int bufnum = 0;
			vBufnum = -1;
			_entries = new List<clsJsonElement[]>();
			int bOffset = 0;  // parsing offset into buffer
			int jsonStart = 0;  // vBuffer base to calculate value offsets
			clsJsonElement[] entry;
			string buffer = PaddedBuffer(bufnum); ;


			while (bufnum < buffers.Count) {
				int tempInt = buffer.IndexOf("{", bOffset);
				if (tempInt < 0) {
					return;
				}
				entry = new clsJsonElement[fieldCnt];
				int ixe;
				for (ixe = 0; ixe < fieldCnt; ixe++) {
					entry[ixe] = new clsJsonElement();
				}
				_entries.Add(entry);
				bOffset = tempInt + 1;
				if (bOffset >= buffer.Length) {
					return;
				}
				
				while (bufnum < buffers.Count)
				{
					string entryFieldName = parseFieldName(buffer, bOffset);
					int fieldNameLength = entryFieldName.Length;
					int fieldNumber = -1;
					if (entryFieldName == "") {
						break;
					}
					bOffset += fieldNameLength;
					if (bOffset >= buffer.Length || buffer[bOffset] != ':') {
						ExceptionLoggingService.Instance.WriteLog(1, "ERROR " + nameof(clsJsonParse) + "<expected :");
						return;
					}
					if (bUseFieldNumbers) {
						fieldNumber = int.Parse(entryFieldName);
					} else {
						entryFieldName = parseString(entryFieldName);
					}
					bOffset += 1;
					int valueStart = bOffset;
					int valueEnd = parseFieldValue(buffer, bOffset);
					if (bOffset == valueEnd) {
						return;  // parsing error
					}
					bOffset = valueEnd;
					// After a value, only ',' (more fields) or '}' (end of entry) may follow.
					if (bOffset >= buffer.Length && bufnum < buffers.Count - 1 || buffer[bOffset] != ',' && buffer[bOffset] != '}') {
						return;  // parsing error
					}
					char quitChar = buffer[bOffset];
					bOffset += 1;
					// Without numbering, each new name takes the next index; when more names
					// appear than expected, the entry grows and fieldCnt is raised for later
					// entries.
					if (fieldNumber < 0) {
						if (!_fields.ContainsKey(entryFieldName)) {
							_fields.Add(entryFieldName, _fields.Count);
							if (_fields.Count > fieldCnt) {
								clsJsonElement[] newEntry = new clsJsonElement[_fields.Count];
								entry.CopyTo(newEntry, 0);
								for (int ixx = entry.Count(); ixx < newEntry.Count(); ixx++) {
									newEntry[ixx] = new clsJsonElement();
								}
								entry = newEntry;
								_entries[_entries.Count - 1] = entry;
								fieldCnt = _fields.Count;
							}
						}
						fieldNumber = _fields[entryFieldName];
					}
					clsJsonElement element = entry[fieldNumber];
					// Only a four-character value is tested, because the literal null is stored as
					// length -1, which GetValue returns as null.
					string value = ((valueEnd - valueStart) == 4 ? buffer.Substring(valueStart, 4) : "");
					element.jsonBufnum = (short)(bufnum + bufferBase);
					element.jsonStart = (short)(valueStart - jsonStart);
					element.jsonLen = (short)(value == "null" ? -1 : (valueEnd - valueStart));
				

					// For copasetic buffers, reaching the last character, such as a closing ']',
					// moves to offset 0 of the next buffer; otherwise the overflow carries into
					// the next buffer, whose start the padded text already held.
					while (bBuffersCopasetic && bOffset >= buffers[bufnum].Length - 1 || bOffset >= buffers[bufnum].Length) {
						if (bBuffersCopasetic) {
							bOffset = 0;
						} else {
							bOffset -= buffers[bufnum].Length;
						}
						bufnum += 1;
						jsonStart = 0;
						DBInstance.ProgressInc();
						if (bufnum < buffers.Count) {
							buffer = PaddedBuffer(bufnum);
						}
						if (bBuffersCopasetic) {
							break;
						}
					}

					if (quitChar == '}') {
						break;
					}

				}
			}
		}

		public string GetCurrentBuffer () {
			return vBuffer == null ? "" : vBuffer;
		}

		/// <summary>
		/// Returns null for an unknown field or a JSON null; otherwise cuts the stored span from
		/// vBuffer and unescapes it. With bAutoClean and copasetic buffers, moving to a later
		/// buffer nulls the one just left.
		/// </summary>
		public string GetValue (clsJsonElement[] entry, string fieldName) {
			if (_fields.ContainsKey(fieldName)) {
				int i = vBufnum;
				clsJsonElement element = entry[_fields[fieldName]];
				if (element.jsonLen < 0) {
					return null;
				}
				SetValueBuffers(element.jsonBufnum);
				if (bAutoClean && bBuffersCopasetic && i < vBufnum && i >= 0) {
					_buffers[i] = null;
				}
				string result;
				try {
					result = parseString(vBuffer.Substring(element.jsonStart, element.jsonLen));
				} catch (System.Exception ex) {
					ExceptionLoggingService.Instance.WriteLog(1, "ERROR GetValue entry " + _fields[fieldName].ToString() +
						"[" + fieldName + "] (" + element.jsonBufnum.ToString() + ":" + element.jsonStart.ToString() +
						"," + element.jsonLen.ToString() + ")>" + vBuffer + "\n\n" + _buffers[vBufnum]);
					throw ex;
				}
				return result;
			} else {
				return null;
			}
		}
		/// <summary>
		/// For a quoted value, returns the index after the first quote that is not preceded by an
		/// odd run of backslashes: in "a\"b" the escaped quote is skipped and the last one ends the
		/// value. Other values end at the nearer ',' or '}'. Returning offset itself signals
		/// failure.
		/// </summary>
		private int parseFieldValue (string buffer, int offset) {
			int i;
			int quot2, quotCtInner, quotCheckOffset, ix;
			if (offset >= buffer.Length) {
				return offset;
			}

			if (buffer[offset] == '\"') {
				i = -1;
				quot2 = -1;
				quotCheckOffset = offset + 1;
				while (i < 0) {
					quotCtInner = -1;
					while (quotCtInner < 0) {
						quotCtInner = 0;
						quot2 = buffer.IndexOf('\"', quotCheckOffset);
						if (quot2 < 0) {
							return offset;
						}
						for (ix = quot2 - 1; ix >= quotCheckOffset; ix--) {
							if (buffer[ix] != '\\') {
								break;
							}
							quotCtInner++;
						}
						if (quotCtInner % 2 == 1) {
							quotCtInner = -1;
							quotCheckOffset = quot2 + 1;
						}
					}
					i = quot2;
					break;
				}
				return quot2 + 1;
			}

			int comma = buffer.IndexOf(',', offset);
			int bracket = buffer.IndexOf('}', offset);
			if (comma >= 0 && (comma < bracket || bracket < 0)) {
				return comma;
			}
			if (bracket >= 0 && (bracket < comma || comma < 0)) {
				return bracket;
			}
			return offset;
		}


		/// <summary>
		/// Returns a quoted name together with its quotes, an unquoted name up to the next ':', or
		/// "" when neither is found.
		/// </summary>
		private string parseFieldName (string buffer, int offset) {
			int i = -1;
			int quot2, quotCheckOffset;

			if (offset >= buffer.Length) {
				return "";
			}
			if (buffer[offset] == '"') {
				i = -1;
				quot2 = -1;
				quotCheckOffset = offset + 1;
				while (i < 0) {
					quot2 = buffer.IndexOf('\"', quotCheckOffset);
					if (quot2 < 0) {
						return "";
					}
					if (quot2 != quotCheckOffset && buffer[quot2 - 1] == '\\' && (quot2 - 2 < offset || buffer[quot2 - 2] != '\\')) {
						quotCheckOffset = quot2 + 1;
					} else {
						i = quot2;
						break;
					}
				}
				return buffer.Substring(offset, quot2 - offset + 1);
			}
			int offset2 = buffer.IndexOf(':', offset);
			if (offset2 < 0) {
				return "";
			}
			return buffer.Substring(offset, offset2 - offset);
		}

		private string DeleteFieldName (string buffer, int bufnum, int offset, int nameLen) {
			StringBuilder sb = new StringBuilder(buffer.Substring(0, offset));
			int bLen = _buffers[bufnum].Length;
			if (offset < _buffers[bufnum].Length) {
				StringBuilder sb2 = new StringBuilder(offset > 0 ? _buffers[bufnum].Substring(0, offset) : "");
				if (offset + nameLen < bLen) {
					sb2.Append(_buffers[bufnum].Substring(offset + nameLen));
				}
				_buffers[bufnum] = sb2.ToString();
			}
			if (offset + nameLen > bLen && (bufnum < _buffers.Count - 1)) {
				_buffers[bufnum + 1] = _buffers[bufnum + 1].Substring((offset + nameLen) - bLen);
			}
			sb.Append(buffer.Substring(offset + nameLen));
			return sb.ToString();
		}

		/// <summary>
		/// parses a string into an object
		/// </summary>
		/// <param name="raw">raw string into object, expected to be enclosed with double-quotes and containing JSON-safe escape sequences.</param>
		/// <returns>object with escape sequeces converted to C# strings.</returns>
		private string parseString (string raw) {
			// Strips the quotes and unescapes the rest; unquoted text such as numbers or true
			// passes through unchanged.
			if (raw == "\"\"") {
				return "";
			}
			if (raw.Length > 0 && raw[0] == '\"') {
				string result;
				try {
					result = unescapeJson(raw.Substring(1, raw.Length - 2));
				} catch (Exception ex) {
					ExceptionLoggingService.Instance.WriteLog(1, "ERROR parseString>" + raw);
					throw ex;
				}
				return result;
			}
			return raw;
		}

		private static string unescapeJson (string s) {
			StringBuilder sb = new StringBuilder(s.Length);
			for (int i = 0; i < s.Length; i++) {
				char c = s[i];
				if (c != '\\') {
					sb.Append(c);
					continue;
				}
				if (i + 1 >= s.Length) {
					break;
				}
				char e = s[++i];
				int code;
				switch (e) {
					case 'n': sb.Append('\n'); break;
					case 't': sb.Append('\t'); break;
					case 'r': sb.Append('\r'); break;
					case 'b': sb.Append('\b'); break;
					case 'f': sb.Append('\f'); break;
					case 'u':
						if (i + 4 < s.Length && int.TryParse(s.Substring(i + 1, 4), System.Globalization.NumberStyles.HexNumber, null, out code)) {
							sb.Append((char)code);
							i += 4;
						} else {
							sb.Append(e);
						}
						break;
					default: sb.Append(e); break;
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// When buffers are not copasetic, appends following buffers until about 2000 extra
		/// characters are added, or stops just after the second "},{" of a buffer and keeps its
		/// "},", so a value running past its own buffer can still be read.
		/// </summary>
		private string PaddedBuffer (int bufnum) {
			StringBuilder sb = new StringBuilder(_buffers[bufnum]);
			int baseLen = sb.Length;
			if (!bBuffersCopasetic) {
				while (bufnum + 1 < _buffers.Count && sb.Length - baseLen < 2000) { // make sure we have some room to read values if they are near end of buffer.  Fields with array values will break unless all the buffers are copasetic.
					bufnum += 1;
					int ix1 = _buffers[bufnum].IndexOf("},{");
					if (ix1 >= 0) {
						ix1 = _buffers[bufnum].IndexOf("},{", ix1 + 1);
					}
					if (ix1 > 0) {
						sb.Append(_buffers[bufnum].Substring(0, ix1 + 2));
						break;
					}
					sb.Append(_buffers[bufnum]);
				}
			}
			return sb.ToString();
		}
	}
}
