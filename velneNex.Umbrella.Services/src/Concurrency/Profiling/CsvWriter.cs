/*
 * Writes tab-separated text rows to a TextWriter, doing every write on the given scheduler. The
 * header row is queued from the constructor, before any data row can be queued. Each later row
 * writes one cell per header, in header order, and flushes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reactive.Concurrency;

namespace velneNex.Umbrella.Services.Concurrency.Profiling
{
    internal class CsvWriter : IDisposable
    {
        private readonly IScheduler _outputScheduler;
        private readonly TextWriter _output;
        private readonly string[] _headers;

        public CsvWriter(IScheduler outputScheduler, TextWriter output, params string[] headers)
        {
            // Null and empty header lists are both rejected with ArgumentNullException.
            if (headers == null || headers.Length == 0) throw new ArgumentNullException("headers");
            _outputScheduler = outputScheduler;
            _output = output;
            _headers = headers;

            Scheduler.Schedule(_outputScheduler, WriteHeaders);
        }

        private void WriteHeaders()
        {
            // The flag is true after the first column has been written, which
            // puts a tab before each later column.
            bool needsSeparator = false;
            foreach (string header in _headers)
            {
                if (needsSeparator) _output.Write('\t');
                _output.Write(header);
                needsSeparator = true;
            }
            _output.WriteLine();
            _output.Flush();
        }

        public void Write(IDictionary<string, string> values)
        {
            // The dictionary is read only when the queued action runs, so it must not be changed
            // after it is handed to Write.
            Scheduler.Schedule(_outputScheduler, () =>
            {
                bool needsSeparator = false;
                foreach (string header in _headers)
                {
                    if (needsSeparator) _output.Write('\t');
                    _output.Write(GetValue(values, header));
                    needsSeparator = true;
                }
                _output.WriteLine();
                _output.Flush();
            });
        }

        private string GetValue(IDictionary<string, string> values, string header)
        {
            // A header missing from the dictionary gives an empty cell, which keeps every row the
            // same number of columns as the header row.
            return values.ContainsKey(header) ? values[header] : string.Empty;
        }

        public void Dispose()
        {
            // Disposal only flushes, and runs on the calling thread rather than the output
            // scheduler; closing the underlying writer is left to its owner.
            _output.Flush();
        }
    }
}
