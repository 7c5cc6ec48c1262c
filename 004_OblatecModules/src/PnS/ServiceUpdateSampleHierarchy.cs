/*
 * Merges new attribute values into a set of root samples and every sample descended from them,
 * using one database context that is saved once at the end. Execute loads the root samples by ID.
 * UpdateSamples then works one level at a time: it updates that level, loads their children by
 * ParentID, and recurses until a level is empty. The rootSampleIDs map records which root supplied
 * each visited sample's values, so descendants receive their root's attributes. The map and
 * rootSamples are instance state shared across the recursion.
 */
using System;
using Oblatec.Core.DataAccess.Managers;
using Oblatec.Core.Infrastructure;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Oblatec.Core.DataAccess;
using Microsoft.EntityFrameworkCore;

namespace Oblatec.Modules.PnS
{
    public class ServiceUpdateSampleHierarchy
    {
        /// <summary>
        /// Input for one root: its sample ID, the attributes to merge, and entity values, which are
        /// rejected if present.
        /// </summary>
        public class RootSample
        {
            public string ID { get; set; }
            public Dictionary<string,object> Attributes { get; set; }
            public Dictionary<string,object> EntityValues { get; set; }
        }
        readonly IDataAccessManager _dam;
        CurrentUser _currentUser;
        Dictionary<string, string> rootSampleIDs = new Dictionary<string, string>();
        List<RootSample> rootSamples;

        public ServiceUpdateSampleHierarchy(IDataAccessManager dam, ICurrentUserAccessor currentUserAccessor)
        {
            _dam = dam;
            _currentUser = currentUserAccessor.CurrentUser;
        }

        /// <summary>
        /// Returns "OK" once every level is saved, and requested IDs with no stored sample are
        /// skipped. If anything throws, SaveChanges is not reached and nothing from this call is
        /// written.
        /// </summary>
        public object Execute(List<RootSample> rootSamples)
        {
            this.rootSamples = rootSamples;
            using (OblatecDBContext db = _dam.CreateEFContext())
            {
                List<string> sampleIDs = rootSamples.Select(rs =>  rs.ID).ToList();
                foreach (RootSample rootSample in rootSamples) {
                    // Each root maps to itself. A repeated ID gives one map entry, but Single in
                    // UpdateSamples then throws because two RootSamples match.
                    rootSampleIDs[rootSample.ID] = rootSample.ID;
                }
                UpdateSamples(db, db.Samples.Where(s => sampleIDs.Contains(s.ID)).ToList());
            
                db.SaveChanges();
            }
            return "OK";
        }

        private void UpdateSamples(OblatecDBContext db, List<Sample> samples)
        {
            if (samples.Count == 0)
            {
                return;
            }
            foreach (Sample smp in samples)
            {
                // Finds the root whose values apply to this sample, using the map filled by
                // Execute or by the previous level.
                RootSample current = rootSamples.Single(r  => r.ID == rootSampleIDs[smp.ID]);

                if (current.Attributes != null) {
                    Dictionary<string,object> existingAttributes;

                    if (smp.Attributes == null)
                    {
                        existingAttributes = new Dictionary<string, object>();
                    }
                    else
                    {
                        // Stored attributes are a JSON object. Incoming keys overwrite and stored
                        // keys not sent are kept, so stored {a:1,b:2} with incoming {b:5,c:3}
                        // saves {a:1,b:5,c:3}.
                        existingAttributes = JsonConvert.DeserializeObject<Dictionary<string, object>>(smp.Attributes);
                    }

                    foreach (string key in current.Attributes.Keys)
                    {
                        existingAttributes[key] = current.Attributes[key];
                    }
                    smp.Attributes = JsonConvert.SerializeObject(existingAttributes);
                }

                if(current.EntityValues != null)
                {
                    // This throws after earlier samples were changed in memory, and since Execute
                    // saves only at the end, none of those changes are written.
                    throw new NotSupportedException("Updating entity values is not supported");
                }
            }

            List<string> sampleIDs = samples.Select(s => s.ID).ToList();
            List<Sample> children = db.Samples.Where(s => sampleIDs.Contains(s.ParentID)).ToList();

            foreach (Sample smp in children)
            {
                // A child inherits its parent's root mapping, which was set at the previous level.
                rootSampleIDs[smp.ID] = rootSampleIDs[smp.ParentID];
            }

            // Recursion ends when a level has no children, through the Count check at the top.
            UpdateSamples(db, children);
        }
    }
}
