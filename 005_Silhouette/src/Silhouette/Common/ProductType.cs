/*
 * Models a closed set of product kinds as enum-like singleton objects, each carrying a number, a
 * display description, a suite and a flag for whether it needs a license. Two lazily built
 * dictionaries map numbers and field names back to those singletons, and both are filled by
 * reflecting over the class's public static fields. Equality, hashing, ordering and the int
 * conversions all work on the number alone, so two instances with the same number behave as the
 * same product.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Silhouette.Common
{
    // Note: This purposely mimics an Enumeration, but is not haeded down to a specific
    // underlying string.  This is necessary to appease C#'s type system
    public class ProductType : IEquatable<ProductType>, IComparable<ProductType>
    {
        public const int SilhouetteMobileValue = 0;
        public const int SilhouetteCentralValue = 1;
        public const int SilhouetteConnectValue = 2;
        public const int SilhouetteLinkValue = 3;
        public const int FastSCANIIValue = 5;
        public const int FastSCANIIPolhemusValue = 6;
        public const int InsigniaIIValue = 7;
        public const int SilhouetteTokenServiceValue = 8;

        // These are 'public readonly' to equalize their accessibility with their static counterparts below.  Since
        // we have to check sub-fields, these cannot be 'const'
        public static readonly ProductType SilhouetteMobile = new ProductType(SilhouetteMobileValue, "SilhouetteMobile", ProductSuite.Silhouette);
        public static readonly ProductType SilhouetteCentral = new ProductType(SilhouetteCentralValue, "SilhouetteCentral", ProductSuite.Silhouette);
        public static readonly ProductType SilhouetteConnect = new ProductType(SilhouetteConnectValue, "SilhouetteConnect", ProductSuite.Silhouette);
        public static readonly ProductType SilhouetteLink = new ProductType(SilhouetteLinkValue, "SilhouetteLink", ProductSuite.Silhouette, false);
        public static readonly ProductType FastSCANII = new ProductType(FastSCANIIValue, "FastSCAN II", ProductSuite.FastSCANII);
        public static readonly ProductType FastSCANIIPolhemus = new ProductType(FastSCANIIPolhemusValue, "FastSCAN II (Polhemus)", ProductSuite.FastSCANIIPolhemus);
        public static readonly ProductType InsigniaII = new ProductType(InsigniaIIValue, "Insignia II", ProductSuite.InsigniaII);
        public static readonly ProductType SilhouetteTokenService = new ProductType(SilhouetteTokenServiceValue, "SilhouetteTokenService", ProductSuite.Silhouette);

        /// <summary>
        /// Lazy delays the reflection scan until the first lookup, after type initialization has
        /// assigned the static instances above, so the scan reads populated fields.
        /// </summary>
        private static readonly Lazy<Dictionary<int, ProductType>> ProductTypesByValue = new Lazy<Dictionary<int, ProductType>>(CreateProductTypesByNumbers);
        /// <summary>
        /// Keys come from field names, not descriptions, and compare case-insensitively, so
        /// "fastscanii" finds FastSCANII while "FastSCAN II" finds nothing.
        /// </summary>
        private static readonly Lazy<Dictionary<string, ProductType>> ProductTypesByString = new Lazy<Dictionary<string, ProductType>>(CreateProductTypesByStringDictionary);

        private readonly string description;
        private readonly ProductSuite suite;
        private readonly bool requiresLicense;
        private readonly int value;
        private ProductType(int value, string description, ProductSuite suite, bool requiresLicense = true)
        {
            this.value = value;
            this.description = description;
            this.suite = suite;
            this.requiresLicense = requiresLicense;
        }

        /// <summary>
        /// True for every instance except SilhouetteLink, which passes false to the constructor.
        /// </summary>
        public bool RequiresLicense { get { return this.requiresLicense; } }

        public int Value { get { return this.value; } }

        public string Description { get { return description; } }

        public ProductSuite Suite { get { return this.suite; } }

        public bool Equals(ProductType other)
        {
            if (other == null)
            {
                return false;
            }

            return Value == other.Value;
        }

        /// <summary>
        /// A null instance converts to 0, which is also SilhouetteMobileValue, so a null sent
        /// through int and back yields SilhouetteMobile. The int? conversion below keeps null as
        /// null.
        /// </summary>
        public static explicit operator int(ProductType productType)
        {
            if (productType != null)
            {
                return productType.Value;
            }
            return 0;
        }

        public static explicit operator int?(ProductType productType)
        {
            if (productType != null)
            {
                return productType.Value;
            }

            return null;
        }

        public static explicit operator ProductType(int value)
        {
            return FromValue(value);
        }

        public static explicit operator ProductType(int? value)
        {
            if (value.HasValue)
            {
                return FromValue(value.Value);
            }

            return null;
        }

        /// <summary>
        /// Hashing on the number matches Equals, so equal instances land in the same dictionary or
        /// set bucket.
        /// </summary>
        public override int GetHashCode()
        {
            return this.Value.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ProductType);
        }

        /// <summary>
        /// Operands are cast to object so that the null checks use reference comparison instead of
        /// recursing into this operator. Two non-null operands are equal when their numbers match.
        /// </summary>
        public static bool operator ==(ProductType a, ProductType b)
        {
            if (ReferenceEquals(a, b))
            {
                return true;
            }

            if (((object)a == null) || ((object)b == null))
            {
                return false;
            }

            return a.Value == b.Value;
        }

        public static bool operator !=(ProductType a, ProductType b)
        {
            return !(a == b);
        }

        /// <summary>
        /// TryGetValue leaves result null when no field carries the number, so for example 42
        /// returns null rather than throwing.
        /// </summary>
        public static ProductType FromValue(int value)
        {
            ProductType result;
            ProductTypesByValue.Value.TryGetValue(value, out result);
            return result;
        }

        /// <summary>
        /// Sorted ascending by number, so SilhouetteMobile (0) comes first and
        /// SilhouetteTokenService (8) comes last.
        /// </summary>
        public static IEnumerable<ProductType> GetValues()
        {
            IEnumerable<ProductType> items = ProductTypesByValue.Value.Values;
            return items.OrderBy(a => a.Value);
        }

        //
        // We don't want to have many ProductType instances, so we map them using a Dictionary from number
        // to ProductType. This method is used as that dictionary based on all the static members of ProductType
        //
        private static Dictionary<int, ProductType> CreateProductTypesByNumbers()
        {
            Dictionary<int, ProductType> productTypesByNumbers = new Dictionary<int, ProductType>();

            // GetFields also returns the const int fields; their boxed values fail the 'as
            // ProductType' cast and are skipped. If two fields shared a number, the one visited
            // last would take the slot.
            var properties = typeof(ProductType).GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly);
            foreach (var property in properties)
            {
                ProductType productType = property.GetValue(null) as ProductType;
                if (productType != null)
                {
                    productTypesByNumbers[productType.Value] = productType;
                }
            }

            return productTypesByNumbers;
        }

        //
        //  IComparable interface
        //
        public int CompareTo(ProductType other)
        {
            // Orders by number only, which keeps ordering consistent with Equals and GetHashCode.
            return this.value.CompareTo(other.value);
        }

        //
        //  Mimicing ToString for an Enum, a poor-man's Enum.TryParse (so,
        //  definitely, don't use too many of these).
        //

        public override string ToString()
        {
            // Returns the field name, not Description: FastSCANII gives "FastSCANII" while its
            // Description is "FastSCAN II". Each call walks the name dictionary linearly, and an
            // empty string is the fallback when no entry matches.
            foreach (KeyValuePair<string, ProductType> pair in ProductTypesByString.Value)
            {
                if (pair.Value.Value == this.Value)
                {
                    return pair.Key;
                }
            }

            return string.Empty;
        }

        public static bool TryParse(string value, out ProductType result)
        {
            // Looks up by field name, ignoring case. On a miss it returns false and leaves result
            // null.
            return ProductTypesByString.Value.TryGetValue(value, out result);
        }

        private static Dictionary<string, ProductType> CreateProductTypesByStringDictionary()
        {
            Dictionary<string, ProductType> result = new Dictionary<string, ProductType>(StringComparer.OrdinalIgnoreCase);

            var properties = typeof(ProductType).GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly);
            foreach (var property in properties)
            {
                ProductType productType = property.GetValue(null) as ProductType;
                if (productType != null)
                {
                    result[property.Name] = productType;
                }
            }

            return result;
        }
    }
}
