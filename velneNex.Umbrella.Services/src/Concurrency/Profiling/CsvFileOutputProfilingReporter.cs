/*
 * Writes one tab-separated row per completed scheduled item, and one marker row per named step, to
 * a file created through the isolated storage service. The constructor opens the file, wraps it in
 * a StreamWriter and hands it to a CsvWriter with the ten column names, which queues the header
 * row on the output scheduler. Each call builds a dictionary keyed by column name and passes it to
 * the writer, which writes on the output scheduler; Dispose is queued on that same scheduler.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reactive.Concurrency;
using velneNex.Umbrella.Concurrency;
using velneNex.Umbrella.Services.Contract.Persistence;
using System;

namespace velneNex.Umbrella.Services.Concurrency.Profiling
{
    public class CsvFileOutputProfilingReporter : IProfilingReporter, IDisposable
    {
        private readonly IScheduler _outputScheduler;
        /// <summary>
        /// Both the writer and the stream are owned here; CsvWriter.Dispose only flushes its
        /// TextWriter, so the stream is disposed separately after that flush has pushed any
        /// buffered text into it.
        /// </summary>
        private readonly CsvWriter _writer;
        private readonly Stream _stream;

        public CsvFileOutputProfilingReporter(IScheduler outputScheduler, IIsolatedStorageService storageService, string path)
        {
            _outputScheduler = outputScheduler;
            _stream = storageService.CreateFile(path);
            var writer = new StreamWriter(_stream);
            _writer = new CsvWriter(outputScheduler, writer, SchedulerField, StatusField, ScheduledField, CanceledField, DelayField, ExecutedField, DurationField, TerminatedField, ExceptionField, OriginContextField);
        }

        public void ItemCompleted(ProfilingScheduledItem item)
        {
            var values = new Dictionary<string, string>(10);
            values[SchedulerField] = item.Scheduler.GetFullName();
            values[StatusField] = item.Status.ToString();
            values[ScheduledField] = GetValue(item.Scheduled);
            values[CanceledField] = GetValue(item.Canceled);
            values[DelayField] = GetValue(item.Delay);
            values[ExecutedField] = GetValue(item.Executed);
            values[DurationField] = GetValue(item.Duration);
            values[TerminatedField] = GetValue(item.Terminated);
            values[ExceptionField] = GetValue(item.Exception);
            values[OriginContextField] = GetValue(item.OriginContext);
            
            _writer.Write(values);
        }

        public void MarkStepCompleted(string name)
        {
            // The step time is read from the output scheduler when the call is made, not when the
            // row is written.
            var now = _outputScheduler.Now;
            var values = new Dictionary<string, string>(3);
            // Only three columns are filled; CsvWriter writes an empty cell for each of the seven
            // columns missing from the dictionary.
            values[SchedulerField] = name;
            values[StatusField] = "STEP";
            values[ScheduledField] = GetValue(now);
            
            _writer.Write(values);
        }

        private string GetValue(SchedulerContext context)
        {
            // The context is turned into text by string concatenation, which uses its ToString,
            // and then escaped like any other string.
            return context != null ? GetValue(context + "") : string.Empty;
        }

        private string GetValue(Exception exception)
        {
            // Only the exception message is kept, escaped; with no exception the cell gets null,
            // which the TextWriter writes as nothing.
            return exception != null ? GetValue(exception.Message) : null;
        }

        private string GetValue(TimeSpan? timeSpan)
        {
            if (!timeSpan.HasValue) return string.Empty;
            // Durations are written as total milliseconds in invariant format, so 1.5 seconds
            // becomes "1500" whatever the current culture.
            return timeSpan.Value.TotalMilliseconds.ToString(CultureInfo.InvariantCulture);
        }

        private string GetValue(DateTimeOffset? dateTime)
        {
            if (!dateTime.HasValue) return string.Empty;
            // The "hh" format is the 12-hour clock with five fractional digits, so
            // 14:03:07.1234567 is written as "02:03:07.12345".
            return dateTime.Value.ToString("hh:mm:ss.fffff", CultureInfo.InvariantCulture);
        }

        private string GetValue(string s)
        {
            // Tabs and line breaks inside a value are escaped as literal backslash sequences, so a
            // value can never split a cell or a row.
            return s.Replace("\t", "\\t").Replace("\r", "\\r").Replace("\n", "\\n");
        }

        private const string SchedulerField = "Scheduler";
        private const string StatusField = "Status";
        private const string ScheduledField = "Scheduled";
        private const string CanceledField = "Canceled";
        private const string DelayField = "Delay";
        private const string ExecutedField = "Executed";
        private const string DurationField = "Duration";
        private const string TerminatedField = "Terminated";
        private const string ExceptionField = "Exception";
        private const string OriginContextField = "Origin";

        /// <summary>
        /// The writer is disposed before the stream; both are disposed on the output scheduler, after
        /// rows already queued there.
        /// </summary>
        public void Dispose()
        {
            _outputScheduler.Schedule(() =>
            {
                _writer.Dispose();
                _stream.Dispose();
            });
        }
    }
}
