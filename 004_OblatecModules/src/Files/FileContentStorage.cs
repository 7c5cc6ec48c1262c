/*
 * Stores file bytes as FileContent rows in the database context and reads them back by row ID. Add
 * chooses a column by media type: types beginning with "text" are decoded as UTF-8 into the text
 * column, and everything else is kept as raw bytes. It then stamps the file with the new row ID
 * and this storage's name. Add only puts the row into the context and saves nothing itself. Get
 * turns text rows back into UTF-8 bytes.
 */
using System;
using System.Linq;
using Oblatec.Core.DataAccess;
using Oblatec.Core.Infrastructure;

namespace Oblatec.Modules.Files
{
    public class FileContentStorage : IFileStorage
    {
        private readonly OblatecDBContext _db;

        public FileContentStorage(OblatecDBContext db)
        {
            _db = db;
        }


        public File Add(File file)
        {
            string fileContentID = _db.CreateID<FileContent>();
            FileContent fileContent = new FileContent { ID = fileContentID };
            

            // Case-insensitive prefix match, so "text/plain" and "TEXT/html" both take the text
            // path. MediaType must be non-null here, or StartsWith throws.
            if (file.MediaType.StartsWith("text", StringComparison.InvariantCultureIgnoreCase))
            {
                fileContent.TxtContent = System.Text.Encoding.UTF8.GetString(file.Content);
                fileContent.IsBinary = false;
            }
            else
            {
                fileContent.BinContent = file.Content;
                fileContent.IsBinary = true;
            }
            _db.FileContents.Add(fileContent);
            // FileManager.Get later uses ExternalID and ExternalSystem to pick the storage and
            // fetch these bytes.
            file.ExternalID = fileContentID;
            file.ExternalSystem = nameof(FileContentStorage);

            return file;
        }

        public byte[] Get(string externalId)
        {
            FileContent storedContent = _db.FileContents.FirstOrDefault(x => x.ID == externalId);

            if (storedContent == null)
                throw new UserMessageException(ErrorCode.NotFound, $"There is no record in the FileContent table with the requested ID: {externalId}");

            // The flag decides which column holds the content.
            if (storedContent.IsBinary is false)
                return System.Text.Encoding.UTF8.GetBytes(storedContent.TxtContent);
            else
                return storedContent.BinContent;
        }
    }
}
