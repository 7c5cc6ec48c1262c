/*
 * Records a check-out. It reads a user and a list of items from a JSON payload. In one database
 * context it then creates a CheckOut storage transaction, clears the location of every listed
 * sample or plate and stores each item linked to the transaction. Execute resets the per-call
 * fields, CheckInput fills the user and items, and UpdateDatabase consumes them; no location is
 * read from the payload. Only the transaction is returned in the change set.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Oblatec.Core.DataAccess;
using Oblatec.Core.DataAccess.Entities;
using Oblatec.Core.DataAccess.Managers;
using Oblatec.Core.Infrastructure;

namespace Oblatec.Modules.Storage
{
	public class ServiceStorageCheckOut
	{
		private readonly IDataAccessManager _dam;
		private CurrentUser _currentUser;
		private JObject _payload;
		private string _userID;
		DataChanges _changes = new DataChanges();
		private string _locationID;
		private List<StorageTcnItem> _items = new List<StorageTcnItem>();
		private List<IDataRow> _rows = new List<IDataRow>();

		public ServiceStorageCheckOut(IDataAccessManager dam, ICurrentUserAccessor currentUserAccessor)
		{
			_dam = dam;
			_currentUser = currentUserAccessor.CurrentUser;
		}

		public object Execute(dynamic payload)
		{
			_payload = payload;
			_changes = new DataChanges();
			_userID = null;
			_locationID = null;
			_items = new List<StorageTcnItem>();
			_rows = new List<IDataRow>();

			CheckInput();
			UpdateDatabase();
			return _changes;
		}

		private void UpdateDatabase()
		{
			// Update database
			using (var dc = _dam.CreateEFContext())
			{
				// LocationID starts null here and is taken from the items instead: each item with
				// a non-blank location overwrites it, so items at L1 and then L2 leave L2 on the
				// transaction.
				var tran = new StorageTransaction()
				{
					ID = dc.CreateID("StorageTransactionID"),
					UserID = _userID,
					LocationID = _locationID,
					Type = "CheckOut"
				};
				_rows.Add(tran);
				_changes.AddNew(tran);
				foreach (var item in _items)
				{
					if (item.SubjectClass == "Sample")
					{
						var entity = dc.Samples.Single(s => s.ID == item.SubjectID);
						if (!string.IsNullOrWhiteSpace(entity.LocationID))
							tran.LocationID = entity.LocationID;
						entity.LocationID = null;
					}
					else
					{
						// As in check-in, any class other than Sample is treated as a plate, and
						// Single throws unless exactly one row has the ID.
						var entity = dc.Plates.Single(p => p.ID == item.SubjectID);
						if (!string.IsNullOrWhiteSpace(entity.LocationID))
							tran.LocationID = entity.LocationID;
						entity.LocationID = null;
					}
					item.TransactionID = tran.ID;
					_rows.Add(item);
				}
				dc.AddRows(_rows);
				dc.SaveChanges();
			}
		}

		private void CheckInput()
		{
			_userID = _payload["userID"]?.Value<string>();
			if (string.IsNullOrWhiteSpace(_userID))
				_userID = _currentUser.ID;
			foreach (var jsonItem in _payload["items"])
			{
				_items.Add(new StorageTcnItem()
				{
					SubjectClass = jsonItem.Value<string>("eClass"),
					SubjectID = jsonItem.Value<string>("id")
				});
			}
		}
	}
}
