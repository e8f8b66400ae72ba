/*
 * Accepts reader jobs and reports whether a stream entity is finished.
 */
namespace ExplorerPlugins.EvraNo.Export
{
    internal interface IJobQueue
    {
        void AddJob(ReaderJob job);
        bool IsFinished(StreamEntityID id);
    }
}
