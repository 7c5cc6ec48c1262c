/*
 * Resolves alias-based references against a chain of scopes. Index 0 of scopeContent is the
 * scope's own dictionary and the rest are its parents, innermost first, so Lookup returns the
 * nearest binding and inner aliases shadow outer ones. ProcessLookup resolves a single
 * "$alias.field" value, and ProcessArrayLookup collects one field, optionally drilled into JSON,
 * across a list of entities.
 */
using Newtonsoft.Json.Linq;
using Oblatec.Core.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Oblatec.Core.DataAccess.Queries
{
    public class DatasetQueryScope
    {
        private List<Dictionary<string, object>> scopeContent;

        public DatasetQueryScope()
        {
            scopeContent = new List<Dictionary<string, object>>();
            scopeContent.Add(new Dictionary<string, object>());
        }

        /// <summary>
        /// The parent's dictionaries are shared rather than copied, so a later Add on the parent is
        /// visible through this child.
        /// </summary>
        public DatasetQueryScope(Dictionary<string, object> childScopeContent, DatasetQueryScope parentScope)
        {
            scopeContent = new List<Dictionary<string, object>>();
            scopeContent.Add(childScopeContent);
            scopeContent.AddRange(parentScope.scopeContent);
        }

        /// <summary>
        /// Writes only to this scope's own dictionary and overwrites an existing key.
        /// </summary>
        public void Add(string key, object value)
        {
            scopeContent[0][key] = value;
        }

        private dynamic Lookup(String alias)
        {
            var scope = scopeContent.FirstOrDefault(x => x.ContainsKey(alias));

            if(scope == null)
                throw new UserMessageException("Undefined alias: " + alias);

            return scope[alias];
        }

        /// <summary>
        /// Expects "alias.field[.json.path]": "s.Data.a.b" reads field Data of each entity in list
        /// s and then SelectToken("a.b"). The alias must hold a List&lt;DynamicEntity&gt;,
        /// otherwise the cast throws.
        /// </summary>
        public List<string> ProcessArrayLookup(string lookup)
        {
            var segments = lookup.Split('.');

            if (segments.Length < 2)
                throw new UserMessageException("Invalid collection reference: " + lookup);

            var alias = segments[0];
            var fieldName = segments[1].ToLowerInvariant();

            List<DynamicEntity> entities = (List<DynamicEntity>)Lookup(alias);

            List<string> values = new List<string>();

            if (entities.Count == 0)
                return values;

            foreach (var entity in entities)
            {
                // Single throws if no key, or more than one key, matches case-insensitively.
                // String values ignore any path, and values that are neither strings nor JObjects
                // are skipped.
                var field = entity.Single(x => x.Key.Equals(fieldName, StringComparison.InvariantCultureIgnoreCase));

                string value = null;

                if (field.Value is string)
                {
                    value = (string) field.Value;
                }
                else if (segments.Length > 2 && field.Value is JObject)
                {
                    var jsonPath = string.Join('.', segments.Skip(2));
                    value = (string)((JObject)field.Value).SelectToken(jsonPath);
                }

                if (value != null)
                {
                    values.Add(value);
                }
            }
            return values.Distinct().ToList();
        }

        /// <summary>
        /// Values that are null, empty or do not start with '$' are returned unchanged.
        /// </summary>
        public string ProcessLookup(string fieldValue)
        {
            if (string.IsNullOrEmpty(fieldValue) || fieldValue[0] != '$')
            {
                return fieldValue;
            }

            // \w+ allows exactly one dot, so "$s.a.b" throws, and the alias must hold a single
            // DynamicEntity.
            Regex fieldOrVariableReference = new Regex(@"^\$(\w+)\.(\w+)$");
            var match = fieldOrVariableReference.Match(fieldValue);

            if (!match.Success)
            {
                throw new UserMessageException("Invalid lookup: " + fieldValue);
            }

            var alias = match.Groups[1].Value;
            var fieldName = match.Groups[2].Value;

            var entity = (DynamicEntity)Lookup(alias);

            // A non-string field value yields null.
            return entity.Single(x => x.Key.Equals(fieldName, StringComparison.InvariantCultureIgnoreCase)).Value as string;
        }
    }
}
