/*
 * Turns a submitted JSON request into database rows in one context. The rows are a Sent request
 * holding the raw payload text, an optional note, and a Completed collection linked to the request
 * by a Payload cross-reference. One sample is added per payload entry, and each is listed in the
 * collection in payload order. Samples with a plate name are placed in wells of plates created on
 * first mention, while the others get a generated ID. The returned change set holds the request
 * and the samples.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Oblatec.Core.DataAccess;
using Oblatec.Core.DataAccess.Managers;
using Oblatec.Core.Infrastructure;

namespace Oblatec.Modules.WFM
{
	public class ServiceSubmitRequest
	{
		private readonly IDataAccessManager _dam;
		private CurrentUser _currentUser;
		DataChanges changes = new DataChanges();

		public ServiceSubmitRequest(IDataAccessManager dam, ICurrentUserAccessor currentUserAccessor)
		{
			_dam = dam;
			_currentUser = currentUserAccessor.CurrentUser;
		}

		public object Execute(dynamic json)
		{
			changes = new DataChanges();
			var jsonObj = (JToken)json;
			var rows = new List<object>();
			using (var dc = _dam.CreateEFContext())
			{
				var jReq = jsonObj["request"];
				if (jReq == null)
					throw new UserMessageException("Invalid JSON - missing 'request'");
				var req = new Request()
				{
					ID = dc.CreateID("RequestID"),
					InboxID = jReq.Value<string>("inboxID"),
					Description = jReq.Value<string>("description"),
					Status = "Sent",
					Type = jReq.Value<string>("type"),
					Payload = jsonObj["payload"].ToString(),
					SentByID = _currentUser.ID
				};
				rows.Add(req);
				changes.AddNew(req);

				var note = jsonObj.Value<string>("note");
				// A blank or missing note adds no row, and a saved note is not included in the
				// returned changes.
				if (!string.IsNullOrWhiteSpace(note))
					rows.Add(new Note()
					{
						ID = dc.CreateID<Note>(),
						SubjectClass = "Request",
						SubjectID = req.ID,
						Description = "Request Note",
						Content = note,
						Type = "RequestNote"
					});

				var coll = new Collection()
				{
					ID = dc.CreateID("CollectionID"),
					Type = "RequestPayload",
					Status = "Completed"
				};
				rows.Add(coll);

				rows.Add(new XRef()
				{
					FromClass = "Request",
					FromID = req.ID,
					ToClass = "Collection",
					ToID = coll.ID,
					Type = "Payload"
				});

				// sortIdx numbers collection items 0, 1, 2 in payload order. usedPlates maps each
				// plate name in this payload to the one Plate created for it, so later samples
				// with the same name share that plate.
				var sortIdx = 0;
				var usedPlates = new Dictionary<string, Plate>();
				foreach (var jSample in jsonObj["payload"]["samples"])
				{
					var format = "Tube";
					var posR = 0;
					var posC = 0;
					Plate plate = null;
					string sampleID;
					var plateID = jSample.Value<string>("plate");
					if (!string.IsNullOrWhiteSpace(plateID))
					{
						format = "Well";
						var wellStr = jSample.Value<string>("well");
						posR = Well.ExtractRow(wellStr);
						posC = Well.ExtractCol(wellStr);

						if (!usedPlates.ContainsKey(plateID))
						{
							usedPlates[plateID] = new Plate()
							{
								ID = dc.CreateID("PlateID"),
								Name = plateID,
								NRows = 8,
								NCols = 12,
								Format = "Plate"
							};
							// Plates go straight into the Plates set rather than into rows, and
							// existing plates with the same name are not looked up.
							dc.Plates.Add(usedPlates[plateID]);
						}
						plate = usedPlates[plateID];
						// The well sample ID is the plate ID with its first character replaced by
						// S, followed by Well.Format of the row and column.
						sampleID = "S" + plate.ID.Substring(1) + Well.Format(posR, posC);
					}
					else
					{
						sampleID = dc.CreateID("SampleID");
					}

					var sample = new Sample()
					{
						ID = sampleID,
						ExternalID = jSample.Value<string>("externalID"),
						Name = jSample.Value<string>("name"),
						Content = jSample.Value<string>("content"),
						Type = jSample.Value<string>("type"),
						Status = "Initial",
						UserID = req.UserID,
						DepartmentID = req.DepartmentID,
						Barcode = jSample.Value<string>("barcode"),
						Description = jSample.Value<string>("description"),
						Format = format,
						PosRow = posR,
						PosCol = posC,
						PlateID = plate?.ID
					};

					if (string.IsNullOrWhiteSpace(sample.Type))
						sample.Type = "Other";
					if (string.IsNullOrWhiteSpace(sample.Name))
						sample.Name = sample.ID;

					changes.AddNew(sample);
					rows.Add(sample);
					rows.Add(new CollItem()
					{
						CollectionID = coll.ID,
						EntityClass = "Sample",
						EntityID = sample.ID,
						SortIndex = sortIdx++
					});
				}

				dc.AddRows(rows);
				
				dc.SaveChanges();
			}

			return changes;
		}
	}
}
