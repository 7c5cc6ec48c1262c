/*
 * Holds two text constants. Description lays out the Entity and EntityAttribute views, one
 * indented column per line with its SQL type, and SQL holds only a line break.
 */
namespace Oblatec.Modules.EntityIndex
{
    public class EntityIndexModel
    {
        public const string Description = @"
VIEW: Entity
  URI VARCHAR(100)
  ID VARCHAR(30)
  EntityClass VARCHAR(30)
  CreatedDate DATE
  CreatedBy VARCHAR(30)
  ModifiedDate DATE
  ModifiedBy VARCHAR(30)
  Name NVARCHAR(100)
  OriginURI NVARCHAR(100)
  Type VARCHAR(30)
  Status VARCHAR(30)
  Description NVARCHAR(100)
  DepartmentID VARCHAR(30)
  UserID VARCHAR(30)

VIEW: EntityAttribute
  URI VARCHAR(100)
  ID VARCHAR(30)
  EntityClass VARCHAR(30)
  Name VARCHAR(30)
  ValueID VARCHAR(30)
  ValueText NVARCHAR(100)
  ValueDecimal DECIMAL(18,4)
  ValueDate DATE

";

        public const string SQL = @"
";
    }

    
}
