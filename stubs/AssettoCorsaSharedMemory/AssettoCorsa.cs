// Stands in for the game's shared-memory reader: raises the three pages from the memory-mapped files
// acpmf_static, acpmf_physics and acpmf_graphics in the temp folder, which the game stand-in writes.
namespace AssettoCorsaSharedMemory
{
    using System;
    using System.IO;
    using System.IO.MemoryMappedFiles;
    using System.Runtime.InteropServices;
    using System.Threading;

    /// <summary>
    /// Static page event arguments.
    /// </summary>
    public class StaticInfoEventArgs : EventArgs
    {
        /// <summary>
        /// Static page.
        /// </summary>
        public StaticInfo StaticInfo;
    }

    /// <summary>
    /// Physics page event arguments.
    /// </summary>
    public class PhysicsEventArgs : EventArgs
    {
        /// <summary>
        /// Physics page.
        /// </summary>
        public Physics Physics;
    }

    /// <summary>
    /// Graphics page event arguments.
    /// </summary>
    public class GraphicsEventArgs : EventArgs
    {
        /// <summary>
        /// Graphics page.
        /// </summary>
        public Graphics Graphics;
    }

    /// <summary>
    /// Reads the game's pages at their intervals.
    /// </summary>
    public class AssettoCorsa
    {
        /// <summary>
        /// Static page interval in ms.
        /// </summary>
        public int StaticInfoInterval;

        /// <summary>
        /// Physics page interval in ms.
        /// </summary>
        public int PhysicsInterval;

        /// <summary>
        /// Graphics page interval in ms.
        /// </summary>
        public int GraphicsInterval;

        /// <summary>
        /// True while the page threads run.
        /// </summary>
        private volatile bool _isRunning;

        /// <summary>
        /// Raised with the static page.
        /// </summary>
        public event EventHandler<StaticInfoEventArgs> StaticInfoUpdated;

        /// <summary>
        /// Raised with the physics page.
        /// </summary>
        public event EventHandler<PhysicsEventArgs> PhysicsUpdated;

        /// <summary>
        /// Raised with the graphics page.
        /// </summary>
        public event EventHandler<GraphicsEventArgs> GraphicsUpdated;

        /// <summary>
        /// Start raising the events.
        /// </summary>
        public void Start()
        {
            _isRunning = true;
            Run(StaticInfoInterval, () =>
            {
                var page = Read("acpmf_static", typeof(StaticInfo));
                if (page != null && StaticInfoUpdated != null) StaticInfoUpdated(this, new StaticInfoEventArgs { StaticInfo = (StaticInfo)page });
            });
            Run(PhysicsInterval, () =>
            {
                var page = Read("acpmf_physics", typeof(Physics));
                if (page != null && PhysicsUpdated != null) PhysicsUpdated(this, new PhysicsEventArgs { Physics = (Physics)page });
            });
            Run(GraphicsInterval, () =>
            {
                var page = Read("acpmf_graphics", typeof(Graphics));
                if (page != null && GraphicsUpdated != null) GraphicsUpdated(this, new GraphicsEventArgs { Graphics = (Graphics)page });
            });
        }

        /// <summary>
        /// Stop raising the events.
        /// </summary>
        public void Stop()
        {
            _isRunning = false;
        }

        /// <summary>
        /// Reads one page at its interval on a thread of its own, so a handler waiting on the
        /// program's lock holds no pool thread.
        /// </summary>
        /// <param name="interval">Interval in ms.</param>
        /// <param name="read">Reads the page and raises its event.</param>
        private void Run(int interval, Action read)
        {
            new Thread(() =>
            {
                while (_isRunning)
                {
                    Thread.Sleep(interval);
                    read();
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Read a page from its file in the temp folder.
        /// </summary>
        /// <param name="name">Page file name.</param>
        /// <param name="type">Page type.</param>
        /// <returns>The page, or null while the file is missing or not yet its full size.</returns>
        private static object Read(string name, Type type)
        {
            FileStream stream;
            try
            {
                stream = new FileStream(Path.GetTempPath() + name, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
            }
            catch (FileNotFoundException)
            {
                return null;
            }

            using (stream)
            {
                if (stream.Length < Marshal.SizeOf(type))
                {
                    return null;
                }

                using (var file = MemoryMappedFile.CreateFromFile(stream, null, 0, MemoryMappedFileAccess.Read, null, HandleInheritability.None, true))
                using (var view = file.CreateViewAccessor(0, 0, MemoryMappedFileAccess.Read))
                {
                    return Marshal.PtrToStructure(view.SafeMemoryMappedViewHandle.DangerousGetHandle(), type);
                }
            }
        }
    }
}
