/*
 * Builds static lookup tables of animal rows from the Animals sheet and answers questions about
 * animal types. Init must run first: it fills the id dictionary and splits the rows into trophy
 * and critter arrays using each row's TrophyAnimal flag, and the other static members read those
 * fields. The type tests combine membership in the trophy array with case-insensitive substring
 * checks on the enum name, so renaming an enum value can change how it is classified. AnimalInfo
 * wraps one row's key/value data and picks hit points for a tier.
 */
using System;
using System.Collections.Generic;
using BelviMex.CoreClasses;
using UnityEngine;

namespace BbhGame
{
    public class AnimalData : LgBaseClass
    {
        /// <summary>
        /// Keyed by the sheet's row key, as Init adds them; null until Init runs.
        /// </summary>
        static Dictionary<string, AnimalInfo> _AllAnimalsById;
        /// <summary>
        /// Trophy and critter rows in sheet key order; Init puts each row into exactly one of the
        /// two arrays.
        /// </summary>
        static AnimalInfo[] _TrophyAnimals;
        static AnimalInfo[] _CritterAnimals;

        public AnimalData()
        {
        }

        //* Static functions *//

        public static AnimalInfo GetAnimalById(string id)
        {
            // An unknown id gives null after a debug assert. The catch also turns a ContainsKey
            // exception, such as from a null id or from a call before Init, into the same null
            // result, so callers must handle null.
            AnimalInfo animal = null;
            try
            {
                if (_AllAnimalsById.ContainsKey(id))
                {
                    animal = _AllAnimalsById[id];
                }
                else
                {
                    DebugAssert(animal != null, "Tried to get a non-existent AnimalInfo with id: " + id);
                }
            }
            catch
            {
                DebugAssert(animal != null, "Tried to get a non-existent AnimalInfo with id: " + id);
            }
            return animal;
        }

        public static AnimalInfo GetAnimalByType(AnimalType type)
        {
            AnimalInfo animal = null;
            // Linear scan that returns the first row with this type, or null if there is none; if
            // several rows share a type, which one is returned depends on dictionary enumeration
            // order.
            foreach (KeyValuePair<string, AnimalInfo> pair in _AllAnimalsById)
            {
                if (pair.Value.Type == type)
                {
                    animal = pair.Value;
                    break;
                }
            }
            return animal;
        }

        public static bool IsMaleTrophyAnimal(AnimalType animal)
        {
            // True only when a row of this type is in the trophy array and the enum name lacks
            // "female"; a type with no sheet row gives false.
            for (int i = 0; i < _TrophyAnimals.Length; i++)
            {
                if (_TrophyAnimals[i].Type == animal && !IsFemaleTrophy(animal))
                {
                    return true;
                }
            }
            return false;
        }

        public static bool IsBigTrophy(AnimalType animal)
        {
            // Both tests must hold, so a female trophy whose name contains "big" is still false,
            // because IsMaleTrophyAnimal rejects it.
            if (IsMaleTrophyAnimal(animal) && animal.ToString().ToLower().Contains("big"))
            {
                return true;
            }
            return false;
        }

        public static bool IsMonsterTrophy(AnimalType animal)
        {
            // Same rule as IsBigTrophy, with "monster" as the substring.
            if (IsMaleTrophyAnimal(animal) && animal.ToString().ToLower().Contains("monster"))
            {
                return true;
            }
            return false;   
        }

        public static bool IsAnyTrophyAnimal(AnimalType animal)
        {
            // Matches by type against the trophy array only, with no female check.
            for (int i = 0; i < _TrophyAnimals.Length; i++)
            {
                if (_TrophyAnimals[i].Type == animal)
                {
                    return true;
                }
            }
            return false;
        }

        public static bool IsFemaleTrophy(AnimalType animal)
        {
            // Pure name test: true for any enum name containing "female" in any letter case,
            // whether or not the type is a trophy or has a sheet row at all.
            return animal.ToString().ToLower().Contains("female");
        }

        public static bool IsCritter(AnimalType animal)
        {
            // Negation of trophy membership, so None and any type without a trophy row count as
            // critters, even though the critter array holds only sheet rows.
            return !IsAnyTrophyAnimal(animal);
        }

        public static AnimalInfo[] GetTrophyAnimals()
        {
            // Returns the array Init built, not a copy, so writing into it changes what every
            // caller and the trophy tests see.
            return _TrophyAnimals;    
        }

        public static AnimalInfo[] GetCritters()
        {
            return _CritterAnimals;
        }
        

        //* Static load from xls *//
        public static void Init()
        {
            // Initialize data
            _AllAnimalsById = new Dictionary<string, AnimalInfo>();

            // Load the data from xls
            LgSerializedXls.DictionarySheet sheet = Bbh.XlsData.GetDictionarySheet("Animals", "UniqueId");
            Assert(sheet != null, "Animals sheet is missing from xls data?!");
            List<AnimalData.AnimalInfo> trophyList = new List<AnimalData.AnimalInfo>();
            List<AnimalData.AnimalInfo> critterList = new List<AnimalData.AnimalInfo>();

            // Rows are visited in the order GetKeys returns, and that order carries into both
            // arrays.
            string[] allRowIds = sheet.GetKeys();
            for (int i = 0; i < allRowIds.Length; i++)
            {
                AnimalData.AnimalInfo animal = sheet.GetRow<AnimalData.AnimalInfo>(allRowIds[i]);
                // Dictionary.Add throws on a repeated key, which stops Init partway with the
                // tables half filled.
                _AllAnimalsById.Add(allRowIds[i], animal);
                // The split uses the row's TrophyAnimal flag, but IsAnyTrophyAnimal later matches
                // by Type, so one flagged row makes every row of that type count as a trophy.
                if (animal.IsTrophyAnimal)
                {
                    trophyList.Add(animal);
                }
                else
                {
                    critterList.Add(animal);
                }
            }
            _TrophyAnimals = trophyList.ToArray();
            _CritterAnimals = critterList.ToArray();
        }


        //* AnimalInfo Class *//

        public class AnimalInfo : LgJsonParamsDictionary
        {
            public AnimalInfo()
            {
            }

            public string UniqueId
            {
                get { return GetValue("UniqueId", string.Empty); }
                set { SetValue("UniqueId", value); }
            }

            public AnimalType Type
            {
                get { return GetValue<AnimalType>("Type", AnimalType.None); }
                set { SetValue("Type", value); }
            }

            public string DisplayName
            {
                get { return GetValue("DisplayName", string.Empty); }
                set { SetValue("DisplayName", value); }
            }

            public string PrefabName
            {
                get { return GetValue("PrefabName", string.Empty); }
                set { SetValue("PrefabName", value); }
            }

            public string TextureName // will not be used for all animals, so use TryGet! 
            {
                get { return GetValue("TextureName", string.Empty); }
                set { SetValue("TextureName", value); }
            }

            //* HPS *//
            string HpsMin { get { return GetValue("HpsMin", string.Empty); } set { SetValue("HpsMin", value); } }
            /// <summary>
            /// HpsMin and HpsMax hold parallel per-tier values; GetHpsForTier reads them by index
            /// and uses the length of HpsMin to bound the tier.
            /// </summary>
            string HpsMax { get { return GetValue("HpsMax", string.Empty); } set { SetValue("HpsMax", value); } }

            public float BaseMovementSpeed // will not be used for all animals, so use TryGet! 
            {
                // Reads as -1 when the row has no speed, so test for a negative value rather than
                // zero.
                get { return GetValue("BaseMovementSpeed", -1.0f); }
                set { SetValue("BaseMovementSpeed", value); }
            }

            public AnimalBaseType BaseType // will not be used for all animals, so use TryGet! 
            {
                get { return GetValue("BaseType", AnimalBaseType.None); }
                set { SetValue("BaseType", value); }
            }

            public bool IsTrophyAnimal
            {
                get { return GetValue("TrophyAnimal", false); }
                set { SetValue("TrophyAnimal", value); }
            }

            public bool IsCritterAnimal
            {
                // Derived from this row's flag, so it can disagree with the static IsCritter,
                // which decides by type.
                get { return !IsTrophyAnimal; }
            }

            public bool IsMaleTrophyAnimal()
            {
                // Delegates by Type, so the answer depends on the trophy array built by Init and
                // not on this row's own flag.
                return AnimalData.IsMaleTrophyAnimal(Type);
            }

            public int GetHpsForTier(int tier, float overrideRarity = 0.0f)
            {
                // Any rarity at or below 0.00001, negatives included, is replaced by a fresh
                // random draw, so passing 0 means "randomise".
                if (overrideRarity <= 0.00001f) //* literally no rarity is zero, so use regular dist
                {
                    overrideRarity = LgRandom.RandomFloatDistrib1();
                }

                // The tier is clamped to the HpsMin list: with three entries, tier 5 becomes 2 and
                // tier -1 becomes 0. HpsMax is read at the same clamped index, so its entries pair
                // with HpsMin's by position.
                tier = Mathf.Clamp(tier, 0, GetAsStringArray("HpsMin").Length - 1);
                // The rarity is the interpolation parameter between that tier's min and max, and
                // the int cast truncates the fraction toward zero.
                return (int)LgMath.InterpOnType(LgMath.InterpType.Linear, GetIndexedFloatValue("HpsMin", tier), GetIndexedFloatValue("HpsMax", tier), overrideRarity);
            }
        }
    }
}
