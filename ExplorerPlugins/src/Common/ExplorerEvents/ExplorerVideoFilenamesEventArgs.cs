/*
 * Event arguments pairing an instrument with an optional list of synchronized video file names.
 */
using BranelorSDK.Core.Instruments.Contracts;
using System;
using System.Collections.Generic;

namespace ExplorerPlugins.Common.ExplorerEvents
{
    public class ExplorerVideoFilenamesEventArgs : EventArgs
    {
        public IMultichannelSuiteInstrument Instrument { get; }
        /// <summary>
        /// True only when a list was given and it holds at least one name; a null list and an empty
        /// list both count as no video.
        /// </summary>
        public bool HasSynchronizedVideo => this.SynchronizedVideoFiles != null && this.SynchronizedVideoFiles.Count > 0;

        public List<string> SynchronizedVideoFiles { get; }

        public ExplorerVideoFilenamesEventArgs(IMultichannelSuiteInstrument instrument, List<string> synchronizedVideoFiles = null)
        {
            this.Instrument = instrument;
            this.SynchronizedVideoFiles = synchronizedVideoFiles;
        }
    }
}
