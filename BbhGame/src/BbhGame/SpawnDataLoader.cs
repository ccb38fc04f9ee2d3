/*
 * At Init, builds a table of hunt spawn data for each HuntLocation by reading a compressed JSON
 * resource per enum value. Callers can then fetch one spawn entry from a location's hunt list by
 * its name. Init must run before any lookup.
 */
using System;
using System.Collections.Generic;
using BelviMex.CoreClasses;

namespace BbhGame
{
   public class SpawnDataLoader : LgBaseClass
   {
      static Dictionary<HuntLocation, HuntInstance.AllHuntInfo> _AllHuntsById = null;


      public static HuntInstance.HuntInstanceData GetHuntInstanceSpawnByLocation( HuntLocation location, string spawnName )
      {
         location = HuntLocation.WestVirginia;
         HuntInstance.HuntInstanceData d = null;

         try
         {
            if ( _AllHuntsById.ContainsKey( location ) )
            {
               HuntInstance.AllHuntInfo all = _AllHuntsById[location];
               for ( int i=0; i < all.Hunts.Count; ++i )
               {
                  // Names compare case-insensitively through ToLower, and the first match wins.
                  if ( all.Hunts[i].Name.ToLower() == spawnName.ToLower() )
                  {
                     d = all.Hunts[i];
                     break;
                  }
               }
            }
            else
            {
               // we dont want to crash out if id doesnt exist
               DebugAssert( d != null, "Tried to get a non-existent hunt with HuntLocation: " + location, (int)LgMainLog.MajorEvents.GameLoop );
            }
         }
         catch
         {
            // we dont want to crash out if id doesnt exist
            DebugAssert( d != null, "Tried to get a non-existent hunt with HuntLocation: " + location, (int)LgMainLog.MajorEvents.GameLoop );
         }

         // Runs after every path, so an unmatched spawn name is also reported, and the result is
         // then null.
         DebugAssert( d != null, "Could not locate hunt: " + location + ", " + spawnName, (int)LgMainLog.MajorEvents.GameLoop );

         return d;
      }

      public static void Init()
      {
         _AllHuntsById = new Dictionary<HuntLocation, HuntInstance.AllHuntInfo>();

         // Every value of the enum needs a resource named after it with the suffix _Environment;
         // for example, the value WestVirginia reads WestVirginia_Environment.
         Array hLocations = Enum.GetValues( typeof(HuntLocation) );
         for ( int i=0; i < hLocations.Length; ++i )
         {
            string resourceName = hLocations.GetValue(i).ToString() + "_Environment";
            
            string fetchedResource = null;
            LgTxtFileReader.TryReadResourcesFile( resourceName, out fetchedResource );
   
            string decompressed = fetchedResource;
            LgCompressor.DecompressString( fetchedResource, out decompressed );
   
	         // The decompressed text is parsed as JSON into that location's hunt list and stored
	         // under the enum value.
	         _AllHuntsById.Add( (HuntLocation)hLocations.GetValue(i), LgJsonNode.CreateFromJsonString<HuntInstance.AllHuntInfo>( decompressed ) );
         }
      }
   }
}
