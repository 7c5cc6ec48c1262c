/*
 * Declares three small contracts: an EClass and ID pair, a Barcode limited by MaxLength to 50
 * characters, and created and modified audit hooks that take a CurrentUser.
 */
using System.ComponentModel.DataAnnotations;
using Oblatec.Core.Infrastructure;

namespace Oblatec.Core.DataAccess.Entities
{
    public interface IBasicEntity
    {
        string EClass { get; set; }
        string ID { get; set; }
    }

    public interface IBarcodedEntity
    {
        [MaxLength(50)]
        string Barcode { get; set; }
    }

    public interface IDataRow
    {
        void CreatedAudit(CurrentUser currentUser);
        void ModifiedAudit(CurrentUser currentUser);
    }
}
