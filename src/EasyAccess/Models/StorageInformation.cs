/*
 * Holds the storage key, account name and container name read from both storage-information
 * routes.
 */
namespace AldaBex.EasyAccess.Models
{
    using System.Web;

    public class StorageInformation
    {
        public string StorageKey { get; set; }
        public string AccountName { get; set; }
        public string ContainerName { get; set; }
    }
}
