/*
 * Coordinates file metadata records with the storage that holds their content. Create assigns an
 * ID and adds the record to the Files set. AddToStorage checks the metadata, fills in Size, and
 * passes the file to a storage that sets ExternalID and ExternalSystem on it. Get loads the record
 * by ID and, unless only metadata is wanted, fetches the bytes through the storage named in
 * ExternalSystem. This relies on AddToStorage having set those fields.
 */
using System.Linq;
using Oblatec.Core.DataAccess;
using Oblatec.Core.Infrastructure;
using Oblatec.Modules.Files;

namespace Oblatec.Modules.Files
{
    public class FileManager
    {
        private readonly OblatecDBContext _db;

        public FileManager(OblatecDBContext db)
        {
            _db = db;
        }

        public File Create(File file)
        {
            file.ID = _db.CreateID<File>();
            _db.Files.Add(file);

            return file;
        }

        /// <summary>
        /// Stores the file content in the appropriate system 
        /// depending on the file's properties
        /// </summary>
        public File AddToStorage(File file)
        {
            if(string.IsNullOrEmpty(file.MediaType))
            {
                throw new UserMessageException(ErrorCode.FileMediaTypeNotSet, "The media type of the file has not been set.");
            }

            if (string.IsNullOrEmpty(file.SubjectClass))
            {
                throw new UserMessageException(ErrorCode.FileSubjectClassNotSet, "The subject class has not been set.");

            }

            if (string.IsNullOrEmpty(file.SubjectID))
            {
                throw new UserMessageException(ErrorCode.FileSubjectIDNotSet, "The subject ID has not been set.");
            }

            // Size 0 counts as unset and is taken from the content length, so 1024 bytes of
            // Content gives Size 1024. A null Content throws here.
            if(file.Size == 0)
            {
                file.Size = file.Content.Length;
            }

            var fileStorage = GetFileStorage();
            // The storage changes the same file object in place, so its return value is not
            // needed.
            fileStorage.Add(file);

            return file;
        }

        public File Get(string id, bool onlyMetadata = false)
        {
            File file = _db.Files.FirstOrDefault(x => x.ID == id);
            // A missing ID throws NotFound instead of returning null.
            if (file == null)
                throw new UserMessageException(ErrorCode.NotFound, $"No file with ID '{id}' found.");

            // With onlyMetadata set, no storage lookup happens and Content keeps whatever the
            // loaded record holds.
            if (onlyMetadata is false)
            {
                var fileStorage = GetFileStorage(file.ExternalSystem);
                file.Content = fileStorage.Get(file.ExternalID);
            }

            return file;
        }

        private IFileStorage GetFileStorage(string externalSystem = null)
        {
            // Both branches return FileContentStorage, so any ExternalSystem value, null included,
            // resolves to it.
            if (externalSystem == nameof(FileContentStorage))
            {
                return new FileContentStorage(_db);
            }
            else
            {
                return new FileContentStorage(_db);
            }
        }
    }
}
