// Stand-in for the maker's missing video player plug-in (BranelorVideoPlayer): only what the program uses.
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Linq;
using BranelorSDK.Core.ExtensionDefinitions;
using BranelorSDK.Core.Instruments.Accessories;
using BranelorSDK.Core.Instruments.Contracts;
using BranelorSDK.Core.Ports;
using BranelorSDK.Utilities;
using CaldaNor;

namespace BranelorVideoPlayer
{
    /// <summary>
    /// The video player the shell adds ("BranelorVideoPlayer"). It has one sync in-port, which the
    /// shell joins to the sync out-port of an explorer, and follows what arrives there: OpenFile
    /// loads the named file, NavigateToTimestamp moves to TimeRelative (ms from the recording
    /// start), StopPlaying stops and closes the video. The player keeps the file and the position,
    /// so a window made later shows them too.
    /// </summary>
    [BranelorExtensionMetadata(
        UniqueName = "BranelorVideoPlayer",
        Description = "Plays the video recorded with the data, in step with the explorer",
        DisplayName = "Video Player",
        DeviceCategory = "MediaDisplay",
        PaletteCategory = "Media",
        Guid = "7E2D15AF-B4BC-4566-BE84-07F3F456C419",
        OperationMode = "Analyzer",
        VersionMajor = 1,
        VersionMinor = 0,
        VersionPatchLevel = 0,
        VersionBuild = "0",
        ReleaseTag = "Public",
        StatusTag = "Standard",
        Cardinality = "Multiple",
        BundleName = "BranelorVideoPlayer")]
    public class VideoPlayer : InstrumentBase
    {
        private MediaElement mediaElement;

        public VideoPlayer()
        {
            Settings = new VideoPlayerSettings();
            // The sync kind of the explorers' video out-ports; the port type is the plain one
            // (direction comes from the in-port itself).
            var syncSettings = new SyncChannelSettings();
            SyncPorts.AddSyncInPort(this, syncSettings, SyncPort.EnSyncChannelType.Video, SyncPort.EnSyncPortType.SyncOut);
            syncSettings.SetOwnPort(SyncPorts.GetSyncInPort(syncSettings));
        }

        /// <summary>
        /// Full path of the open video file; null while none is open.
        /// </summary>
        public string FileName { get; private set; }

        /// <summary>
        /// Position asked for last, from the start of the video.
        /// </summary>
        public TimeSpan Position { get; private set; }

        public override void HandleSyncOutportMessage(SyncMessageEventArgs args)
        {
            if (args == null)
            {
                return;
            }
            switch (args.SyncMessageAction)
            {
                case EnSyncMessageAction.OpenFile:
                    if (string.IsNullOrEmpty(args.Filename) || !File.Exists(args.Filename))
                    {
                        Trace.TraceWarning("Video player: no video file {0}", args.Filename);
                        return;
                    }
                    FileName = Path.GetFullPath(args.Filename);
                    Position = TimeSpan.Zero;
                    OnUI(ShowFile);
                    break;
                case EnSyncMessageAction.NavigateToTimestamp:
                    Position = TimeSpan.FromMilliseconds(Math.Max(0, args.TimeRelative));
                    OnUI(ShowPosition);
                    break;
                case EnSyncMessageAction.StopPlaying:
                    FileName = null;
                    Position = TimeSpan.Zero;
                    OnUI(ShowFile);
                    break;
            }
        }

        /// <summary>
        /// Reads the settings the experiment stored (the settings element is the node's first child).
        /// </summary>
        public override ResultTuple SetSettingsFromXmlString(string xmlSettingsNodeString, string pathToConfigFiles, string pathToCustomLayouts)
        {
            ResultTuple result = YaxSerialization.FromXmlString(XElement.Parse(xmlSettingsNodeString).FirstNode?.ToString(), out VideoPlayerSettings settings);
            if (result.IsOK())
            {
                Settings = settings;
                UserDefinedInstrumentName = settings.UserDefinedName;
            }
            return result;
        }

        protected override FrameworkElement LoadUI()
        {
            mediaElement = new MediaElement
            {
                LoadedBehavior = MediaState.Manual,
                UnloadedBehavior = MediaState.Manual,
                ScrubbingEnabled = true,
                Stretch = Stretch.Uniform
            };
            mediaElement.MediaFailed += (s, e) => Trace.TraceWarning("Video player: {0} cannot be played: {1}", FileName, e.ErrorException?.Message);
            ShowFile();
            return new Grid { Background = Brushes.Black, Children = { mediaElement } };
        }

        /// <summary>
        /// Runs the action on the thread of the media element; nothing to do while there is no window.
        /// </summary>
        private void OnUI(Action action)
        {
            if (mediaElement == null)
            {
                return;
            }
            if (mediaElement.Dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                mediaElement.Dispatcher.BeginInvoke(action);
            }
        }

        private void ShowFile()
        {
            mediaElement.Stop();
            mediaElement.Source = FileName == null ? null : new Uri(FileName);
            ShowPosition();
        }

        private void ShowPosition()
        {
            if (mediaElement.Source == null)
            {
                return;
            }
            // Paused, so the frame at the position stands until the next message.
            mediaElement.Position = Position;
            mediaElement.Pause();
        }
    }

    /// <summary>
    /// The player's settings: only what every instrument keeps (name, window open).
    /// </summary>
    public class VideoPlayerSettings : InstrumentSettings
    {
    }
}
