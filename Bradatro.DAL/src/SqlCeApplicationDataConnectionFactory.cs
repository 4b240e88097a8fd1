/*
 * Decorates another connection factory. When a SQL Server Compact connection string names its file
 * with |DataDirectory|, that part becomes an absolute path under the application data folder and
 * _applicationName, and the folder is created first. Connections of other types, or ones not
 * closed, pass through unchanged. The rewrite runs through _validateConnectionString, which the
 * constructor wraps with AsLockedMemoized.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlServerCe;
using System.IO;
using System.Text.RegularExpressions;
using ApplicationFramework.DAL;
using velneNex.Umbrella;
using velneNex.Umbrella.Extensions;

namespace Bradatro.DAL
{
    public class SqlCeApplicationDataConnectionFactory : IConnectionFactory
    {
        /// <summary>
        /// Captures what follows |DataDirectory| up to the next semicolon, ignoring case. For "Data
        /// Source=|DataDirectory|\db.sdf;Max Database Size=256", the file group is "\db.sdf".
        /// </summary>
        private static readonly Regex _regex = new Regex(
            @"Data Source=\|DataDirectory\|(?<file>[^;]+)",
            RegexOptions.CultureInvariant | RegexOptions.IgnoreCase
        );

        private static string _applicationDataDirectory;

        private const string _regexReplacementPattern = @"Data Source={0};";
        private const string _regexFileKey = @"file";

        public static string ApplicationDataDirectory
        {
            get
            {
                return Lazy.Get( ref _applicationDataDirectory, () =>
                {
                    var path = Environment.GetFolderPath( Environment.SpecialFolder.ApplicationData );

                    if ( !path.HasValue() )
                    {
                        // Used when no ApplicationData folder path is available: the application
                        // base directory first, then the current directory.
                        path = AppDomain.CurrentDomain.BaseDirectory ?? Environment.CurrentDirectory ?? string.Empty;
                    }

                    return path;
                } );
            }
        }

        private readonly IConnectionFactory _inner;
        private readonly string _applicationName;
        private Func<string, string> _validateConnectionString;

        public SqlCeApplicationDataConnectionFactory( IConnectionFactory inner, string applicationName )
        {
            _inner = inner;
            _applicationName = applicationName;
            _validateConnectionString = ValidateConnectionString;
            _validateConnectionString = _validateConnectionString.AsLockedMemoized();
        }

        public DbConnection Create()
        {
            var connection = _inner.Create();

            // The connection string can't be changed on an open connection, and only SQL CE
            // strings carry this Data Source form.
            if ( ( connection is SqlCeConnection ) && ( connection.State == ConnectionState.Closed ) )
            {
                connection.ConnectionString = _validateConnectionString( connection.ConnectionString );
            }

            return connection;
        }

        private string ValidateConnectionString( string connectionString )
        {
            var match = _regex.Match( connectionString );

            if ( match.Success )
            {
                // Leading separators are trimmed, otherwise Path.Combine would treat the name as
                // rooted and drop the folder; "|DataDirectory|\db.sdf" becomes
                // "<appdata>\Bradatro\db.sdf".
                var file = Path.Combine( ApplicationDataDirectory, _applicationName, match.Groups[_regexFileKey].Value.TrimStart( Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar ) );
                // DirectoryInfo.Create makes every missing parent folder and does nothing if the
                // folder already exists. This lets SQL CE create the file there.
                new FileInfo( file ).Directory.Maybe( d => d.Create() );
                // Only the matched Data Source portion is replaced with the absolute path; the
                // remaining settings stay as they were.
                connectionString = _regex.Replace( connectionString, _regexReplacementPattern.InvariantCultureFormat( file ) );
            }

            return connectionString;
        }
    }
}
