/*
 * Keeps a process-wide cache from attribute type id to data type. It is filled on first use with
 * every attribute type that SelectAttributeTypes returns. GetDataType answers from that
 * dictionary; on a miss it loads the single type, stores it and returns it, so later calls for
 * that id are hits. Reset swaps in a new lazy cache, so the next read rebuilds the whole
 * dictionary from scratch. Reads and single-id writes take the same lock.
 */
using log4net;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Domain;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Silhouette.Api.Note
{
    public class AttributeTypeTypeCache
    {
        public static AttributeTypeTypeCache Instance { get; } = new AttributeTypeTypeCache();

        private static readonly ILog Log = LogManager.GetLogger(typeof(AttributeTypeTypeCache));
        private readonly object loadingLockObject = new object();
        /// <summary>
        /// Reset replaces this whole field, while single-id loads add entries to the dictionary it
        /// holds, always under loadingLockObject.
        /// </summary>
        private Lazy<Dictionary<Guid, AttributeTypeDataType>> typeCache;

        private AttributeTypeTypeCache()
        {
            InitCache();
        }

        private void InitCache()
        {
            typeCache = new Lazy<Dictionary<Guid, AttributeTypeDataType>>(() => PopulateTypeCache());
        }

        public void Reset()
        {
            InitCache();
        }

        private static Dictionary<Guid, AttributeTypeDataType> PopulateTypeCache()
        {
            var attributeTypes = AttributeType.SelectAttributeTypes();
            return attributeTypes.ToDictionary(type => type.Id, type => type.DataType);
        }

        public AttributeTypeDataType GetDataType(Guid attributeTypeId)
        {
            // This is read before the lock is taken, so the first caller runs the full load
            // outside it. A Lazy built from a factory alone runs that factory on one thread only,
            // and other threads wait for its result.
            var cache = typeCache.Value;
            lock (loadingLockObject)
            {
                if (cache.TryGetValue(attributeTypeId, out var dataType))
                {
                    return dataType;
                }
            }
            return LoadAttributeTypeDataType(attributeTypeId);
        }

        AttributeTypeDataType LoadAttributeTypeDataType(Guid attributeTypeId)
        {
            // The lock serialises these single-id loads with one another and with the reads in
            // GetDataType, which take the same lock.
            lock (loadingLockObject)
            {
                var result = LoadAttributeTypeDataTypeImpl(attributeTypeId);
                typeCache.Value[attributeTypeId] = result;
                return result;
            }
        }

        private static AttributeTypeDataType LoadAttributeTypeDataTypeImpl(Guid attributeTypeId)
        {
            var type = AttributeType.Load(attributeTypeId);
            if (type is null)
            {
                Log.WarnFormat("Missing AttributeType id {0}", attributeTypeId);
                // An unknown id falls back to Text, and the caller stores that fallback. Later
                // lookups of the id therefore return Text from the cache until Reset.
                return AttributeTypeDataType.Text;
            }
            return type.DataType;
        }
    }
}
