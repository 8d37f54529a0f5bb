using System.Collections.Generic;
using System.Linq;
using Xcam.Containers;
using Xcam.Demographics;
using Xcam.Sectors;

namespace Xcam.Technologies
{
    /// <summary>
    /// The vintages of one base technology, by year. A subsector keeps one per base technology
    /// name and asks it for the vintage of each new period.
    /// </summary>
    class TechnologyType
    {
        private SortedDictionary<int, BaseTechnology> _vintages = new SortedDictionary<int, BaseTechnology>();

        /// <summary>
        /// Adds a vintage; a vintage of the same year is replaced.
        /// </summary>
        internal void AddVintage( BaseTechnology tech )
        {
            _vintages[ tech.Year ] = tech;
        }

        /// <summary>
        /// Initializes, for period 0, the vintages older than the base technology of baseYear, so
        /// the capital built before the model start operates beside it.
        /// </summary>
        internal void InitializeTechsFromBase( int baseYear, MoreSectorInfo moreSectorInfo, string regionName,
                                               string sectorName, NationalAccount nationalAccount, Demographic demographic )
        {
            foreach( BaseTechnology tech in _vintages.Values.Where( t => t.Year < baseYear ) )
            {
                tech.InitCalc( moreSectorInfo, regionName, sectorName, nationalAccount, demographic, 0, 0 );
            }
        }

        /// <summary>
        /// Returns a new vintage for newYear, cloned from the vintage of lastYear, or null when a
        /// vintage for newYear was already read in.
        /// </summary>
        internal BaseTechnology InitOrCreateTech( int newYear, int lastYear )
        {
            if( _vintages.ContainsKey( newYear ) )
            {
                return null;
            }

            BaseTechnology newTech = _vintages[ lastYear ].Clone();
            newTech.Year = newYear;
            _vintages.Add( newYear, newTech );
            return newTech;
        }
    }
}
