using Oblatec.Core.DataAccess;

namespace Oblatec.Modules.Files
{
    /// <summary>
    /// A place where file content is kept, found again by the file's ExternalID.
    /// </summary>
    public interface IFileStorage
    {
        File Add(File file);

        byte[] Get(string externalId);
    }
}
