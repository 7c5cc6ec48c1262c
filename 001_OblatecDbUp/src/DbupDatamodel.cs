using Oblatec.Core.DataAccess;
using static Oblatec.Core.DataAccess.Model.Datamodel;
using System.IO;
using Oblatec.Core.DataAccess.Model;
using Oblatec.Core.DataAccess.Queries;
using Oblatec.Core.Infrastructure;

namespace Oblatec.DbUp
{
    public partial class DbupDatamodel
    {
        /// <summary>
        /// The data model: the tables of the embedded Datamodel.txt and the views of the DBViews
        /// classes. Each read parses it anew, because generating the views consumes their SQL.
        /// </summary>
        public static Datamodel DbupModel => Load();

        static Datamodel Load()
        {
            string text;
            using (var stream = typeof(DbupDatamodel).Assembly.GetManifestResourceStream("Oblatec.DbUp.Datamodel.txt"))
            using (var reader = new StreamReader(stream))
            {
                text = reader.ReadToEnd();
            }

            var settings = new OblatecSettings();
            var tables = DatamodelParser.Parse(text);
            return DatamodelParser.Parse(string.Join("\n", text,
                DBViewsCore.EntityIndex(tables, settings),
                DBViewsCore.EntityAttribute(settings),
                DBViewsCore.AuditTrailQuery,
                DBViewsApproval.DDL,
                DBViewsApps.DDL,
                DBViewsAssayDM.DDL,
                DBViewsClientBavarian.DDL(settings),
                DBViewsPnS.DDL,
                DBViewsSciQu.DDL(settings),
                DBViewsWFM.DDL(settings)));
        }
    }
}
