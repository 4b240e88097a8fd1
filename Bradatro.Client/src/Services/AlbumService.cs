/*
 * Builds and sends the requests that read, create and configure albums and upload media into them.
 * Each method chains a request off Repository and returns the pipeline as an IAsyncValue. Album
 * identifiers are slash-separated paths. Most methods escape them twice into a URL path segment,
 * while GetAlbum and CreateAlbum escape them once into an id parameter of the "!" endpoint. The
 * auto-upload album name comes from the machine name, shortened and stripped of disallowed
 * characters, then kept in a field. The authentication service supplies the username that prefixes
 * the root and auto-upload identifiers.
 */
namespace Bradatro.Client.Services
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Reactive;
    using System.Reactive.Linq;
    using System.Text.RegularExpressions;
    using ApplicationFramework.Extensions;
    using ApplicationFramework.Storage;
    using Bradatro.Client.Contracts;
    using Bradatro.Client.Extensions;
    using Bradatro.Entities;
    using velneNex.Umbrella;
    using velneNex.Umbrella.Extensions;
    using velneNex.Umbrella.Web.Query;

    #endregion

    public class AlbumService : IAlbumService
    {
        /// <summary>
        /// Length reserved for the prefix of an auto-upload album name; the machine name gets the
        /// rest of MaxAlbumNameLength.
        /// </summary>
        private const int AutoUploadAlbumNamePrefixLength = 22;

        private const int MaxAlbumNameLength = 50;
        
        /// <summary>
        /// 50 - 22 = 28 characters are left for the machine-name part of the auto-upload album
        /// name.
        /// </summary>
        private const int AllowComputerNamelength = MaxAlbumNameLength - AutoUploadAlbumNamePrefixLength;

        private readonly IAuthenticationService _authentication;

        /// <summary>
        /// Holds the sanitized machine name once LegalComputerName has built it, and is null until
        /// then.
        /// </summary>
        private string _legalComputerName;

        public IRepository Repository { get; set; }

        public AlbumService(IRepository repository, IAuthenticationService authentication)
        {
            Repository = repository;
            _authentication = authentication;
        }

        public IAsyncValue<string> GetRootAlbumIdentifier()
        {
            // Each identity the authentication service emits is turned into its username, which
            // serves as the root album identifier.
            return _authentication.Identity.Select(u => u.Username).AsAsyncValue();
        }

        public IAsyncValue<string> GetAutoUploadAlbumIdentifier()
        {
            // Places the sanitized machine name under the user's root; for example, username
            // "user" and machine "LAB-PC" give "user/LAB-PC".
            return _authentication.Identity.Select(u => u.Username + "/" + LegalComputerName).AsAsyncValue();
        }

        /// <summary>
        /// This is the target album for auto upload
        /// </summary>
        public string AutoUploadTargetAlbum
        {
            get { return LegalComputerName; }
        }

        private string LegalComputerName
        {
            get
            {
                // Truncation comes first and replacement second, so the result is never longer
                // than 28 characters. Each disallowed character becomes exactly one underscore, so
                // the length is unchanged by step 2.
                return Lazy.Get(ref _legalComputerName, () =>
                {
                    // Step 1. truncate to maximum length
                    var compName = Environment.MachineName;
                    var allowedLenCompName = compName.Length > AllowComputerNamelength ? compName.Substring(0, AllowComputerNamelength) : compName;
                    // Allows letters, digits, underscore, space and hyphen; the trailing hyphen in
                    // the class is literal. For example, the 30-character name
                    // "BUILD.SERVER.NUMBER.ONE.EAST.X" is cut to "BUILD.SERVER.NUMBER.ONE.EAST"
                    // and becomes "BUILD_SERVER_NUMBER_ONE_EAST".
                    var r = new Regex("[^a-zA-Z0-9_ -]",
                                      RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

                    // Step 2. replace illegal chars with underscore
                    return r.Replace(allowedLenCompName, "_");
                });
            }
        }

        /// <summary>
        /// Get a album by identifier
        /// </summary>
        public IAsyncValue<Album> GetAlbum(string album, int page = 0, int perPage = 20, bool recursive = false,
                                           bool flat = false, GetAblumMediaOptions mediaOptions = GetAblumMediaOptions.All)
        {
            // Copies the property into a local so the deferred query uses the repository set at
            // call time, even if Repository is reassigned before subscription.
            var repository = Repository;
            // Observable.Defer builds a fresh request for each subscription. The paginated and
            // perpage parameters are sent only when page > 0, while page itself is always sent.
            // For example, page 2 with perPage 20 sends paginated=true, page=2 and perpage=20,
            // whereas page 0 sends only page=0.
            return Observable.Defer(() =>
                                    repository
                                        .Get()
                                        .Endpoint("!")
                                        .Param("id", Uri.EscapeDataString(album))
                                        .Param("paginated", "true", () => page > 0)
                                        .Param("page", page.ToString(CultureInfo.InvariantCulture))
                                        .Param("perpage", perPage.ToString(CultureInfo.InvariantCulture), () => page > 0)
                                        .Param("media", GetMediaOptions(mediaOptions))
                                        .Param("recurse", "true", () => recursive)
                                        .Param("view", "flat", () => flat)
                                        .Json()
                                        .Authenticated("GET", true)
                                        .ToQuery()
                                        .PBCache(Constants.DefaultCacheTimeToLive)
                                        .ToResponseEntity<AlbumResponse>()
                                        .Cache()
                                        .Select(a =>
                                        {
                                            // Stamps the requested page and page size onto the
                                            // returned album so callers can tell which slice they
                                            // hold.
                                            var albumInfo = a.Album;
                                            albumInfo.Attributes.Page = page;
                                            albumInfo.Attributes.PerPage = perPage;
                                            // The Do step that follows sets ParentAlbum on each
                                            // sub-album to this album, so the tree can be walked
                                            // upward.
                                            return albumInfo;
                                        })
                                        .Do(a =>
                                            a.SubAlbums.Maybe(i => i.ToList().ForEach(b => b.ParentAlbum = a))))
                .AsAsyncValue();
        }

        /// <summary>
        /// Get an album's url
        /// </summary>
        /// <param name="albumIdentifier">Name of the album</param>
        /// <returns>URL of the album</returns>
        public IAsyncValue<BradatroUrl> GetAlbumUrl(string albumIdentifier)
        {
            // The identifier is escaped twice, so "user/trips" becomes "user%252Ftrips" and stays
            // a single path segment before "url" is appended.
            return Repository
                .Get()
                .Endpoint(Uri.EscapeDataString(Uri.EscapeDataString(albumIdentifier)))
                .Endpoint("url")
                .Json()
                .Authenticated("GET", true)
                .ToQuery()
                .PBCache(Constants.DefaultCacheTimeToLive)
                .ToResponseEntity<BradatroUrl>()
                .Cache()
                .AsAsyncValue();
        }

        public IAsyncValue<Unit> CreateAlbum(string album)
        {
            // Empty entries are dropped, so leading, trailing or repeated slashes do not produce
            // blank parent or album names.
            var segments = album.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            // For example, "user/trips/rome" gives parent "user/trips" and name "rome", while a
            // single segment "user" gives an empty parent.
            var parentAlbum = string.Join("/", segments.Take(segments.Length - 1));
            // An empty or all-slash path leaves no segments, and Last() then throws
            // InvalidOperationException.
            var subAlbum = segments.Last();
            return Repository
                .Post()
                .Endpoint("!")
                .Param("id", Uri.EscapeDataString(parentAlbum))
                .Param("name", subAlbum)
                .Json()
                .Authenticated("POST", true)
                .ToQuery()
                .ToResponseEntity<BradatroResponse>()
                .SelectValueUnit();
        }

        /// <summary>
        /// Sends the file as multipart form data under the "upload" field, with the media type as a
        /// query parameter and extraData passed along with the payload. The request goes through
        /// ToBackgroundQuery rather than ToQuery as in the other methods.
        /// </summary>
        public IAsyncValue<Unit> UploadMediaToAlbum(string album, IStorageFile file, string targetFileName,
                                                    MediaType fileType, int size, IDictionary<string, string> extraData)
        {
            //Note we have to use 'multipart/form-data' to upload and the data must be encoded as such
            return Repository
                .Post()
                .Endpoint(Uri.EscapeDataString(Uri.EscapeDataString(album)))
                .Endpoint("upload")
                .Param("type", fileType.ToString())
                .Authenticated("POST", true)
                .ParamsToPayload("upload", file, "uploadfile", "application/octet-stream", targetFileName, extraData)
                .ToBackgroundQuery();
        }

        public IAsyncValue<Unit> SavePictureToAlbum(string album, string imageUrl)
        {
            // No file data is sent: type "url" hands the service an image address. The URL is
            // escaped once as a parameter, while the album is escaped twice into the path.
            return Repository
                .Post()
                .Endpoint(Uri.EscapeDataString(Uri.EscapeDataString(album)))
                .Endpoint("upload")
                .Param("type", "url")
                .Param("imageUrl", Uri.EscapeDataString(imageUrl))
                .Json()
                .Authenticated("POST", true)
                .ToQuery()
                .ToResponseEntity<BradatroResponse>()
                .Select(x => new Unit())
                .AsAsyncValue();
        }

        /// <summary>
        /// Maps the media filter to the value of the media query parameter; any value outside the
        /// four listed cases throws InvalidOperationException.
        /// </summary>
        private static string GetMediaOptions(GetAblumMediaOptions mediaOptions)
        {
            switch (mediaOptions)
            {
                    case GetAblumMediaOptions.All:
                        return "all";
                    case GetAblumMediaOptions.None:
                        return "none";
                    case GetAblumMediaOptions.Images:
                        return "images";
                    case GetAblumMediaOptions.Videos:
                        return "videos";
                default:
                    throw new InvalidOperationException("{0} is not supported".InvariantCultureFormat(mediaOptions));
            }
        }

        public IAsyncValue<PrivacySetting> GetAlbumPrivacySettings(string rootAlbum, string albumRelativeIdentifier)
        {
            // Root and relative identifier are joined into one path before the double escape, so
            // "user" and "trips" become "user%252Ftrips". Only the Privacy field of the response
            // is passed on.
            return Repository
                .Get()
                .Endpoint(Uri.EscapeDataString(Uri.EscapeDataString(rootAlbum + "/" + albumRelativeIdentifier)))
                .Endpoint("privacy")
                .Json()
                .Authenticated("GET", true)
                .ToQuery()
                .PBCache(Constants.DefaultCacheTimeToLive)
                .ToResponseEntity<PrivacySettingsResponse>()
                .Select(setting => setting.Privacy)
                .AsAsyncValue();
        }

        public IAsyncValue<Unit> UpdateAlbumPrivacySettings(string rootAlbumIdentifier, string albumRelativeIdentifier,
                                                            PrivacySetting privacySetting, string password = null)
        {
            // ProtectedWithoutPassword is sent as ProtectedWithPassword, and a null password is
            // sent as an empty string, so the password parameter is always present. The relative
            // identifier is also sent on its own, in addition to appearing in the path.
            return Repository
                .Post()
                .Endpoint(Uri.EscapeDataString(Uri.EscapeDataString(rootAlbumIdentifier + "/" + albumRelativeIdentifier)))
                .Endpoint("privacy")
                .Param("privacy", privacySetting == PrivacySetting.ProtectedWithoutPassword ? PrivacySetting.ProtectedWithPassword.ToString() : privacySetting.ToString())
                .Param("identifier", albumRelativeIdentifier)
                .Param("password", password ?? string.Empty)
                .Json()
                .Authenticated("POST", true)
                .ToQuery()
                .ToResponseEntity<PrivacySettingsResponse>()
                .SelectValueUnit();
        }
    }
}
