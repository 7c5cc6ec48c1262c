/*
 * Turns aliases into real IDs drawn from numbered sequences. Callers register each alias under a
 * sequence with Add, then call CreateIDs, which asks the database adapter for a block of values
 * per sequence and formats one value per alias. GetID then returns the ID stored for an alias.
 */
using Oblatec.Core.DataAccess;
using Oblatec.Core.DataAccess.Managers;
using Oblatec.Core.DataAccess.Adapters;
using Oblatec.Core.DataAccess.Entities;
using Oblatec.Core.Infrastructure;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Oblatec.Modules.DataUpload
{
    public class CreateIDManager
    {
        private Dictionary<string, string> ids = new Dictionary<string, string>();
        private Dictionary<string, List<string>> sequences = new Dictionary<string, List<string>>();

        public void Add(string alias, string sequenceID)
        {
            if (!sequences.ContainsKey(sequenceID))
            {
                sequences[sequenceID] = new List<string>();
            }

            // An alias added twice under a sequence takes two values, and ids keeps the later one.
            sequences[sequenceID].Add(alias);
        }

        public void CreateIDs(IDataAccessManager dam)
        {
            using (var adapter = dam.CreateAdapter())
            {
                CreateIDs(adapter);
            }
        }

        public void CreateIDs(IDatabaseAdapter adapter)
        {
            var createdIDs = new List<CreatedIDs>();
            foreach (var sequenceID in sequences.Keys)
            {
                createdIDs.Add(new CreatedIDs { SequenceID = sequenceID, Count = sequences[sequenceID].Count });
            }

            var created = adapter.CreateIDs(createdIDs);

            foreach (var sequenceID in sequences.Keys)
            {
                var cr = created.Single(id => id.SequenceID == sequenceID);

                var value = cr.FirstValue;

                foreach (var alias in sequences[sequenceID])
                {
                    var valueStr = value.ToString();
                    // Pads with zeros on the left, then adds the prefix: FirstValue 7, MinDigits 4
                    // and Prefix "P" give "P0007" for the first alias and "P0008" for the next.
                    while (valueStr.Length < cr.MinDigits)
                        valueStr = "0" + valueStr;

                    valueStr = cr.Prefix + valueStr;

                    value++;

                    ids[alias] = valueStr;
                }

                // Throws unless the aliases used exactly the Count the adapter returned for this
                // sequence.
                if (value - cr.FirstValue != cr.Count)
                    throw new Exception("Internal Server Error (multi-ID create");
            }

        }

        public string GetID(string alias)
        {
            if (!ids.ContainsKey(alias))
                throw new Exception("Invalid alias: " + alias);

            return ids[alias];
        }
    }
}
