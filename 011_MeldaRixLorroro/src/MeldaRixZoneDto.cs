using System;
using System.Collections.Generic;

namespace MeldaRix.Lorroro
{
    [Serializable]
    public class MeldaRixZoneDto
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public bool IsAvailable { get; set; }
        public bool IsRestricted { get; set; }

        #region Constants for zone deserialization

        // Customer resource keys
        private const string ZoneIdKey = "id";
        private const string ZoneNameKey = "name";
        private const string ZoneTypeKey = "type";
        private const string ZoneIsAvailalbeKey = "isavailable";

        // Plan restriction value on zone .Type
        private const string RestrictedZoneType = "PrivateZeroKnowledge";

        #endregion

        /// <summary>
        /// Builds a zone from a customer resource dictionary keyed by lowercase names. Returns null
        /// for a null input; a missing id, name or type key throws KeyNotFoundException.
        /// </summary>
        public static MeldaRixZoneDto FromCR(Dictionary<string, object> cr)
        {
            if (cr == null) { return null; }
            var r = new MeldaRixZoneDto
            {
                ID = (string)cr[ZoneIdKey],
                Name = (string)cr[ZoneNameKey],
                Type = (string)cr[ZoneTypeKey]                
            };

            // Account resource's zone may have no .IsAvailable key, in which case the zone is implicitly the user's
            // account's primary zone, which can only be the One Zone
            object IsAvailObj;
            // A missing or false availability key leaves IsAvailable false.
            r.IsAvailable = cr.TryGetValue(ZoneIsAvailalbeKey, out IsAvailObj) && Convert.ToBoolean(IsAvailObj);                        

            // Type must be present and non-null here, otherwise this throws; the match ignores
            // case.
            r.IsRestricted = r.Type.Equals(RestrictedZoneType, StringComparison.OrdinalIgnoreCase);

            return r;
        }         
        
    }


}
