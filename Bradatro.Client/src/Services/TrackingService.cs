/*
 * Sends usage analytics to the server. LogAction turns an action and its integer parameters into
 * an authenticated JSON POST, reads the reply as a BradatroResponse and completes with Unit. The
 * action and parameter catalogs are shared static instances whose ActionName is the wire name: for
 * actions it becomes the endpoint segment, and for parameters it becomes the parameter key.
 * Requests are created through AnalyticsWebRequestCreate, which puts them in their own HTTP
 * connection group.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reactive;
using System.Reactive.Linq;
using ApplicationFramework;
using Bradatro.Client.Contracts;
using velneNex.Umbrella;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Web.Query;
using Bradatro.Client.Extensions;
using Bradatro.Entities;
using System.Linq;

namespace Bradatro.Client.Services
{
    public class TrackingService : ITrackingService
    {
        public IRepository Repository { get; set; }

        public TrackingService(IRepository repository)
        {
            Repository = repository;
        }

        /// <summary>
        /// One factory is kept per service and reused on every call; it has no fields, so
        /// concurrent requests can share it.
        /// </summary>
        private readonly AnalyticsWebRequestCreate _analyticsWebRequestCreate = new AnalyticsWebRequestCreate();

        public IAsyncValue<Unit> LogAction(BradatroAnalyticsActions action, IDictionary<BradatroAnalyticsParameters, int> parameters)
        {
            // Observable.Defer postpones building the request until subscription, so the
            // parameters dictionary is read at that point rather than when LogAction is called.
            return Observable.Defer(() =>
                {
                    // The action's wire name becomes the endpoint; for example,
                    // AutoUploadActivated posts to win_dtu_auto_on.
                    var queryBuilder = Repository.Post().Endpoint(action.ActionName);
                    // Each entry becomes one parameter keyed by its wire name, and invariant
                    // formatting keeps the digits culture-independent. For example, FileCount with
                    // 12 adds increment=12, and an empty dictionary adds nothing.
                    parameters.ForEach(param => queryBuilder.Param(param.Key.ActionName, param.Value.ToString(CultureInfo.InvariantCulture)));

                    // The custom factory places the request in the Analytics connection group, and
                    // the reply is reduced to Unit, so callers receive no response data.
                    return queryBuilder
                            .Json()
                            .Authenticated("POST")
                            .ToQuery(_analyticsWebRequestCreate)
                            .ToResponseEntity<BradatroResponse>()
                            .SelectValueUnit();
                    }).AsAsyncValue();
        }
    }

    /// <summary>
    /// Catalog of analytics actions, where each static property is one shared instance pairing a
    /// readable Name with the ActionName sent to the server.
    /// </summary>
    public class BradatroAnalyticsActions
    {
        /// <summary>
        /// A static constructor runs once, before any static member is first used, so every
        /// property is set before Find or LogAction can read it.
        /// </summary>
        static BradatroAnalyticsActions()
        {
            AutoUploadSessionStarted = new BradatroAnalyticsActions { ActionName = "win_dtu_auto_sessionstart", Name = "AutoUploadSessionStarted" };
            AutoUploadActivated = new BradatroAnalyticsActions { ActionName = "win_dtu_auto_on", Name = "AutoUploadActivated" };
            AutoUploadDeactivated = new BradatroAnalyticsActions { ActionName = "win_dtu_auto_off", Name = "AutoUploadDeactivated" };
            AutoUploadSessionFileCount = new BradatroAnalyticsActions { ActionName = "win_dtu_auto_filesselected", Name = "AutoUploadSessionFileCount" };
            ManualUploadSessionStarted = new BradatroAnalyticsActions { ActionName = "win_dtu_manual_sessionstart", Name = "ManualUploadSessionStarted" };
            ManualUploadSessionFileCount = new BradatroAnalyticsActions { ActionName = "win_dtu_manual_filesselected", Name = "ManualUploadSessionFileCount" };
            FilenameError = new BradatroAnalyticsActions { ActionName = "win_dtu_error_filename", Name = "FilenameError" };
            AlbumNameError = new BradatroAnalyticsActions { ActionName = "win_dtu_error_albumname", Name = "AlbumNameError" };
            MaxNumberOfFilesPerAlbumExceeded = new BradatroAnalyticsActions { ActionName = "win_dtu_error_2500media", Name = "MaxNumberOfFilesPerAlbumExceeded" };
            MaxNumberOfSubalbumsPerAlbumExceeded = new BradatroAnalyticsActions { ActionName = "win_dtu_error_200subalbum", Name = "MaxNumberOfSubalbumsPerAlbumExceeded" };
            AlbumSetToPrivate = new BradatroAnalyticsActions { ActionName = "win_dtu_privacy_album_private", Name = "AlbumSetToPrivate" };
            AlbumSetToPublic = new BradatroAnalyticsActions { ActionName = "win_dtu_privacy_album_public", Name = "AlbumSetToPublic" };
            AlbumSetToShared = new BradatroAnalyticsActions { ActionName = "win_dtu_privacy_album_shared", Name = "AlbumSetToShared" };
            MyPicturesAddedToAutoUpload = new BradatroAnalyticsActions { ActionName = "win_dtu_mypictures_added", Name = "MyPicturesAddedToAutoUpload" };
            MyPicturesRemovedFromAutoUpload = new BradatroAnalyticsActions { ActionName = "win_dtu_mypictures_removed", Name = "MyPicturesRemovedFromAutoUpload" };
            FolderAddedToAutoUploadFirstUx = new BradatroAnalyticsActions { ActionName = "win_dtu_1stux_folderadded", Name = "FolderAddedToAutoUploadFirstUx" };
            FolderRemovedFromAutoUploadFirstUx = new BradatroAnalyticsActions { ActionName = "win_dtu_1stux_folderremoved", Name = "FolderRemovedFromAutoUploadFirstUx" };
            MyPicturesRemovedFromAutoUploadFirstUx = new BradatroAnalyticsActions { ActionName = "win_dtu_1stux_picturesremoved ", Name = "MyPicturesRemovedFromAutoUploadFirstUx" };
        }

        public static BradatroAnalyticsActions AutoUploadSessionStarted { get; private set; }
        public static BradatroAnalyticsActions AutoUploadActivated { get; private set; }
        public static BradatroAnalyticsActions AutoUploadDeactivated { get; private set; }
        public static BradatroAnalyticsActions AutoUploadSessionFileCount { get; private set; }
        public static BradatroAnalyticsActions ManualUploadSessionStarted { get; private set; }
        public static BradatroAnalyticsActions ManualUploadSessionFileCount { get; private set; }
        public static BradatroAnalyticsActions FilenameError { get; private set; }
        public static BradatroAnalyticsActions AlbumNameError { get; private set; }
        public static BradatroAnalyticsActions MaxNumberOfFilesPerAlbumExceeded { get; private set; }
        public static BradatroAnalyticsActions MaxNumberOfSubalbumsPerAlbumExceeded { get; private set; }
        public static BradatroAnalyticsActions AlbumSetToPrivate { get; private set; }
        public static BradatroAnalyticsActions AlbumSetToPublic { get; private set; }
        public static BradatroAnalyticsActions AlbumSetToShared { get; private set; }
        public static BradatroAnalyticsActions MyPicturesAddedToAutoUpload { get; private set; }
        public static BradatroAnalyticsActions MyPicturesRemovedFromAutoUpload { get; private set; }
        public static BradatroAnalyticsActions FolderAddedToAutoUploadFirstUx { get; private set; }
        public static BradatroAnalyticsActions FolderRemovedFromAutoUploadFirstUx { get; private set; }
        public static BradatroAnalyticsActions MyPicturesRemovedFromAutoUploadFirstUx { get; private set; }

        /// <summary>
        /// The public setters let any caller change a shared instance, and every later LogAction or
        /// Find then sees the changed values.
        /// </summary>
        public string Name { get; set; }
        public string ActionName { get; set; }

        /// <summary>
        /// Builds the list on each call and returns the first instance whose ActionName equals
        /// name, ignoring case; for example, Find("WIN_DTU_AUTO_ON") returns AutoUploadActivated. A
        /// null or unknown name gives null, and a new action is findable only if it is also added
        /// to this list.
        /// </summary>
        public static BradatroAnalyticsActions Find(string name)
        {
            return new[] 
            { 
                AutoUploadSessionStarted, 
                AutoUploadActivated, 
                AutoUploadDeactivated,
                AutoUploadSessionFileCount,
                ManualUploadSessionStarted,
                ManualUploadSessionFileCount,
                FilenameError,
                AlbumNameError,
                MaxNumberOfFilesPerAlbumExceeded,
                MaxNumberOfSubalbumsPerAlbumExceeded,
                AlbumSetToPrivate,
                AlbumSetToPublic,
                AlbumSetToShared,
                MyPicturesAddedToAutoUpload,
                MyPicturesRemovedFromAutoUpload,
                FolderAddedToAutoUploadFirstUx,
                FolderRemovedFromAutoUploadFirstUx,
                MyPicturesRemovedFromAutoUploadFirstUx
            }.FirstOrDefault(i => i.ActionName.Equals(name, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>
    /// Catalog of parameter keys for LogAction, built the same way as the action catalog; FileCount
    /// is its only entry and is sent under the key increment.
    /// </summary>
    public class BradatroAnalyticsParameters
    {
        public static BradatroAnalyticsParameters FileCount { get; private set; }

        static BradatroAnalyticsParameters()
        {
            FileCount = new BradatroAnalyticsParameters { ActionName = "increment" , Name="FileCount"};
        }

        public string Name { get; set; }
        public string ActionName { get; set; }

        /// <summary>
        /// Same lookup rules as BradatroAnalyticsActions.Find: matches on ActionName ignoring case,
        /// and returns null when nothing matches.
        /// </summary>
        public static BradatroAnalyticsParameters Find(string name)
        {
            return new[]
            {
                FileCount
            }.FirstOrDefault(i => i.ActionName.Equals(name, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>
    /// Request factory handed to the query so that analytics calls get their own connection group.
    /// </summary>
    public class AnalyticsWebRequestCreate : IWebRequestCreate
    {
        public WebRequest Create(Uri uri)
        {
            var request = WebRequest.Create(uri);
            // Requests with the same ConnectionGroupName share pooled connections, so analytics
            // traffic does not take connections used by other requests to the same host.
            request.ConnectionGroupName = "Analytics";
            return request;
        }
    }
}
