using System;
using System.IO;

namespace Codriver
{
    /// <summary>
    /// Folders of the program. Each path ends with a separator, since callers append file names.
    /// </summary>
    public class DataDirectory
    {
        /// <summary>
        /// Install folder: the folder of the exe, with the shipped defaults
        /// </summary>
        public string GetInstall()
        {
            return WithSeparator(AppDomain.CurrentDomain.BaseDirectory);
        }

        /// <summary>
        /// Codriver root: the install folder, where profileNeuralNetwork.ser lies
        /// </summary>
        public string GetCodriverRoot()
        {
            return GetInstall();
        }

        /// <summary>
        /// Codriver folder in My Documents, created when missing
        /// </summary>
        public string GetDocuments()
        {
            return Create(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Codriver"));
        }

        /// <summary>
        /// Notes files folder
        /// </summary>
        public string GetTracks()
        {
            return Create(GetDocuments() + "Tracks");
        }

        /// <summary>
        /// Rules and glossaries folder
        /// </summary>
        public string GetGrammar()
        {
            return Create(GetDocuments() + "Grammar");
        }

        /// <summary>
        /// Textures of the panel
        /// </summary>
        public string GetImages()
        {
            return GetInstall() + "Images" + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// The game's folder, from the application setting AssettoCorsaFolder
        /// </summary>
        public string GetAssettoCorsa()
        {
            return WithSeparator(Properties.Settings.Default.AssettoCorsaFolder);
        }

        private static string Create(string folder)
        {
            System.IO.Directory.CreateDirectory(folder);
            return WithSeparator(folder);
        }

        private static string WithSeparator(string folder)
        {
            return folder.EndsWith(Path.DirectorySeparatorChar.ToString()) ? folder : folder + Path.DirectorySeparatorChar;
        }
    }
}
