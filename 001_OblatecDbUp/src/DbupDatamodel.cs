using Oblatec.Core.DataAccess;
using Oblatec.Core.DataAccess.Model.Datamodel;

namespace Oblatec.DbUp
{
    public partial class DbupDatamodel
    {
        
    }
}
