/*
 * Keeps a process-wide cache of display zones built from the current data provider, split into
 * all, available and unavailable sets. SetMeldaRixProvider hooks the provider's ZonesChanged
 * event, so each change rebuilds the cache through RefreshZonesList. The three list properties
 * rebuild lazily when their bag is null, while GetZone only reads what is already built.
 */
using System.Collections.Concurrent;

using System.Collections.Generic;

using System.Linq;

namespace MeldaRix.Lorroro
{
    // Not a DisplayItem: isn't displayed directly in grids
    internal static class DisplayItemCache
    {
        // NOTE: this class assumes that isvalid is checked before calling Zones
        private static IMeldaRixDataProvider _sfprov;
        private static ConcurrentBag<DisplayZone> _allzones;
        private static ConcurrentBag<DisplayZone> _availableZones;
        private static ConcurrentBag<DisplayZone> _unavailableZones;

        public static void SetMeldaRixProvider(IMeldaRixDataProvider sfprov)
        {
            // The old cache is cleared before the null check, so passing null still empties it
            // before the exception is thrown.
            ClearZones();
            if (sfprov == null) throw new System.ArgumentNullException("sfprov");
            _sfprov = sfprov;
            _sfprov.ZonesChanged += (sender, args) => RefreshZonesList();
        }

        private static void ClearZones()
        {
            // Each bag is drained before it is dropped, so callers still holding a bag returned
            // earlier see it empty after a refresh.
            while (_allzones != null && !_allzones.IsEmpty) { DisplayZone dummy; if (!_allzones.TryTake(out dummy)) break; }
            _allzones = null;
            while (_availableZones != null && !_availableZones.IsEmpty) { DisplayZone dummy; if (!_availableZones.TryTake(out dummy)) break; }
            _availableZones = null;
            while (_unavailableZones != null && !_unavailableZones.IsEmpty) { DisplayZone dummy; if (!_unavailableZones.TryTake(out dummy)) break; }
            _unavailableZones = null;
        }

        public static void RefreshZonesList()
        {
            ClearZones();
            IEnumerable<DisplayZone> zonelist;
            // When the provider is missing, invalid or has no zones, all three bags are rebuilt
            // empty rather than left null.
            if (_sfprov != null && _sfprov.IsValid && _sfprov.Zones != null)
            {
                // ToArray fixes one set of DisplayZone instances, so the available and unavailable
                // bags share objects with the all-zones bag instead of re-running the projection.
                zonelist = _sfprov.Zones
                    .Select(z => new DisplayZone(z))
                    .ToArray();
            }
            else
            {
                zonelist = new DisplayZone[] {};
            }
            _allzones = new ConcurrentBag<DisplayZone>(zonelist);
            _availableZones = new ConcurrentBag<DisplayZone>(zonelist.Where(z => z.IsAvailable));
            _unavailableZones = new ConcurrentBag<DisplayZone>(zonelist.Where(z => !z.IsAvailable));
        }

        public static IEnumerable<DisplayZone> AllZones
        {
            get
            {
                if (_allzones == null) RefreshZonesList();
                return _allzones;
            }
        }

        public static IEnumerable<DisplayZone> AvailableZones
        {
            get
            {
                if (_availableZones == null) RefreshZonesList();
                return _availableZones;
            }
        }

        public static IEnumerable<DisplayZone> UnAvailableZones
        {
            get
            {
                if (_unavailableZones == null) RefreshZonesList();
                return _unavailableZones;
            }
        }

        /// <summary>
        /// Does not trigger a refresh: it returns null until a list property or RefreshZonesList
        /// has built the cache, and it matches IDs ignoring case.
        /// </summary>
        public static DisplayZone GetZone(string zoneId)
        {
            return (string.IsNullOrWhiteSpace(zoneId) || _allzones == null || _allzones.IsEmpty)
                ? null
                : _allzones.FirstOrDefault(z => z.ID.Equals(zoneId, System.StringComparison.OrdinalIgnoreCase));
        }

        public static DisplayZone GetSelectAZoneZone()
        {
            // Builds a fresh placeholder zone on each call; the cache never holds it.
            return new DisplayZone("select-a-zone", "[select a Storage Zone]", "[select a Storage Zone]", true, false);
        }
    }
}
