// Stand-in for CsvHelper's old reader API (CsvReader with ReadHeader, FieldHeaders, Read, indexer, GetField): parses RFC 4180 CSV, quoted fields with doubled quotes, commas and line breaks inside.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace CsvHelper
{
    public class CsvReader : IDisposable
    {
        private readonly TextReader _reader;
        private string[] _record;
        private int _row;

        public CsvReader(TextReader reader) { _reader = reader ?? throw new ArgumentNullException(nameof(reader)); }

        public string[] FieldHeaders { get; private set; }

        public string this[int index] { get { return Field(index); } }

        public bool ReadHeader()
        {
            FieldHeaders = NextRecord();
            return FieldHeaders != null;
        }

        public bool Read()
        {
            _record = NextRecord();
            return _record != null;
        }

        public string GetField(string name)
        {
            var index = FieldHeaders == null ? -1 : Array.IndexOf(FieldHeaders, name);
            if (index < 0) throw new InvalidDataException("Field '" + name + "' does not exist in the header record.");
            return Field(index);
        }

        public void Dispose() { _reader.Dispose(); }

        private string Field(int index)
        {
            if (_record == null) throw new InvalidOperationException("Read must be called before a field is read.");
            if (index < 0 || index >= _record.Length) throw new InvalidDataException("Field " + index + " does not exist in row " + _row + ".");
            return _record[index];
        }

        private string[] NextRecord()
        {
            var fields = new List<string>();
            var field = new StringBuilder();
            bool quoted = false, any = false;
            int c;
            while ((c = _reader.Read()) != -1)
            {
                if (quoted)
                {
                    if (c != '"') field.Append((char)c);
                    else if (_reader.Peek() == '"') field.Append((char)_reader.Read());
                    else quoted = false;
                    continue;
                }
                if (c == '\r' || c == '\n')
                {
                    if (c == '\r' && _reader.Peek() == '\n') _reader.Read();
                    if (!any) continue;
                    break;
                }
                any = true;
                if (c == ',')
                {
                    fields.Add(field.ToString());
                    field.Clear();
                }
                else if (c == '"') quoted = true;
                else field.Append((char)c);
            }
            if (!any) return null;
            fields.Add(field.ToString());
            _row++;
            return fields.ToArray();
        }
    }
}
