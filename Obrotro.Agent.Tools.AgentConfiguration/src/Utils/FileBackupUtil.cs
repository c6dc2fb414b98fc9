namespace Obrotro.Agent.Tools.AgentConfiguration.Utils
{
    using System;
    using System.IO;

    /// <summary>
    /// File Utilitiy.
    /// </summary>
    internal class FileBackupUtil
    {
        ///<summary>
        /// Extension for Backup File Name.
        /// </summary>
        public static string BackupExtension = ".bak";

        /// <summary>
        /// Original Full File Name.
        /// </summary>
        private readonly string _orginalFullFilename;

        /// <summary>
        /// Backup File Name.
        /// </summary>
        private readonly string _backupFullFilename;

        /// <summary>
        /// Initializes a new instance of the <see cref="FileBackupUtil" /> class.
        /// </summary>
        /// <param name="fullFilename">File Name to backup.</param>
        public FileBackupUtil(string fullFilename)
        {
            if (fullFilename == null)
            {
                throw new ArgumentNullException("fullFilename");
            }

            this._orginalFullFilename = fullFilename;
            this._backupFullFilename = fullFilename + BackupExtension;

            // A backup left by an earlier run counts as taken, so Restore and DeleteBackup act on
            // it.
            this.IsBackedup = File.Exists(this._backupFullFilename);
        }

        /// <summary>
        /// Gets a value indicating whether file exists.
        /// </summary>
        public bool DoesExist
        {
            get
            {
                return File.Exists(this._orginalFullFilename) || File.Exists(this._backupFullFilename);
            }
        }

        ///<summary>
        /// Gets a value indicating whether file is backed up.
        /// </summary>
        public bool IsBackedup 
        {
            get;
            private set;
        }

        /// <summary>
        /// Backups up file.
        /// </summary>
        public void Backup()
        {
            // If the original is missing, nothing happens and any existing backup is kept as it
            // is.
            if (File.Exists(this._orginalFullFilename))
            {
                // File.Move fails when the target exists, so the older backup is removed first.
                if (File.Exists(this._backupFullFilename))
                {
                    File.Delete(this._backupFullFilename);
                }

                // Moving rather than copying leaves no file at the original path until Restore is
                // called.
                File.Move(this._orginalFullFilename, this._backupFullFilename);
                this.IsBackedup = true;
            }
        }

        /// <summary>
        /// Restore file to orginal state.
        /// </summary>
        public void Restore()
        {
            // Restore and DeleteBackup do nothing unless this instance saw or made a backup.
            if (!this.IsBackedup)
            {
                return;
            }

            if (File.Exists(this._backupFullFilename))
            {
                // The current file is replaced, so changes made after Backup are lost.
                if (File.Exists(this._orginalFullFilename))
                {
                    File.Delete(this._orginalFullFilename);
                }

                File.Move(this._backupFullFilename, this._orginalFullFilename);
            } 
            
            // Cleared even when the backup file is already gone, so a second call does nothing.
            this.IsBackedup = false;
        }

        /// <summary>
        /// Deletes file Backup.
        /// </summary>
        public void DeleteBackup()
        {
            if (!this.IsBackedup)
            {
                return;
            }

            if (File.Exists(this._backupFullFilename))
            {
                File.Delete(this._backupFullFilename);
            }

            this.IsBackedup = false;
        }
    }
}
