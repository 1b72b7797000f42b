/*
 * Adds NPoco helpers for an existence count, two insert-or-update fallbacks and the connection's
 * database name. UpdateOrInsert gets the table name, key name and key default of T from
 * getEntityInfo. That method reads NPoco's TableName and PrimaryKey attributes by reflection on
 * first use and keeps them in a concurrent dictionary shared across threads, with the key default
 * coming from getDefaltValue's own per-type cache.
 */
using NPoco;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;

namespace TravelDAL
{
    public static class NPocoExtersions
    {
        public static bool Exists<T>(this Database db, string tableName, string whereExpr, params object[] args)
        {
            // tableName and whereExpr are joined as raw SQL, and only args are bound, to the @0,
            // @1 placeholders inside whereExpr. For example, ("tblx", "WHERE Id=@0", 5) runs
            // SELECT Count(*) FROM tblx WHERE Id=@0 with 5 bound.
            Sql sql = new Sql("SELECT Count(*) FROM " + tableName + " " + whereExpr, args);
            return db.ExecuteScalar<int>(sql) > 0;
        }

        /// <summary>
        /// 插入/修改，先插入，如果有异常，则修改
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="db"></param>
        /// <param name="poco"></param>
        public static void InsertOrSave<T>(this Database db, T poco)
        {
            try
            {
                db.Insert<T>(poco);
            }
            catch (Exception)
            {
                // Reached on any exception from Insert, not only a duplicate key; an exception
                // from Save goes to the caller.
                db.Save<T>(poco);
            }
        }
        /// <summary>
        /// 更新/插入，先更新，如果没有受影响的行，再插入，如果两次都不成功，则
        /// 依然表现为NPoco目前的特征
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="db"></param>
        /// <param name="poco"></param>
        public static void UpdateOrInsert<T>(this Database db, T poco)
        {
            string tableName = string.Empty;
            string primaryKeyName = string.Empty;
            object defaultValue = null;
            // A type lacking either the TableName or the PrimaryKey attribute makes this method
            // write nothing.
            if (getEntityInfo(poco, out tableName, out primaryKeyName, out defaultValue))
            {
                //如果主键的值是默认值（比如，null，0等），则直接做插入操作
                var primaryKeyValue = typeof(T).GetProperty(primaryKeyName).GetValue(poco);
                // The key name must match a public property of T. Boxed Equals compares values, so
                // an int key of 0 or a string key of "" counts as unset and takes the plain Insert
                // path.
                if (primaryKeyValue == null || primaryKeyValue.Equals(defaultValue))
                {
                    db.Insert<T>(poco);
                    return;
                }
                if (db.Update(poco) == 0)
                {
                    // Passing false for autoIncrement writes the key value the object already
                    // holds instead of letting the server assign one.
                    db.Insert<T>(tableName, primaryKeyName, false, poco);
                }
            }
        }
        public static string DatabaseName(this Database db)
        {
            if (db.Connection == null)
            {
                // With no connection, NPoco's shared connection is opened, and it stays open for
                // later calls on this Database.
                db.OpenSharedConnection();
            }
            return db.Connection.Database;
        }
        /// <summary>
        /// 通过缓存获取实体信息，如果没有，是通过反射获取实体信息和初始化信息缓存
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="poco"></param>
        /// <param name="tableName"></param>
        /// <param name="primaryKeyName"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        private static bool getEntityInfo<T>(T poco, out string tableName, out string primaryKeyName, out object defaultValue)
        {
            tableName = string.Empty;
            primaryKeyName = string.Empty;
            defaultValue = null;
            Type entityType = typeof(T);
            Tuple<string, string, object> cachedValue;
            if (_entityMap.TryGetValue(entityType, out cachedValue))
            {
                tableName = cachedValue.Item1;
                primaryKeyName = cachedValue.Item2;
                defaultValue = cachedValue.Item3;
            }
            else
            {
                foreach (var attr in entityType.GetCustomAttributes(true))
                {
                    if (attr is NPoco.TableNameAttribute tableNameAttribute)
                        tableName = tableNameAttribute.Value;
                    if (attr is NPoco.PrimaryKeyAttribute primaryKeyAttribute)
                    {
                        primaryKeyName = primaryKeyAttribute.Value;
                        // The default is taken from the key property's type.
                        defaultValue = getDefaltValue(entityType.GetProperty(primaryKeyName).PropertyType);
                    }
                }
                // Stored even when an attribute is missing, so each type is reflected only once
                // and later calls go straight to the cached tuple.
                cachedValue = new Tuple<string, string, object>(tableName, primaryKeyName, defaultValue);
                _entityMap[entityType] = cachedValue;
            }
            return !string.IsNullOrEmpty(tableName) && !string.IsNullOrEmpty(primaryKeyName);

        }
        /// <summary>
        /// 获取类型的默认实例，以避免在一些情况下主键值为默认值（字符中的空字符串，long是0等与动态实例化的值一样））时做修改
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        private static object getDefaltValue(Type type)
        {
            object defalutValue = null;
            if (!_cache.TryGetValue(type, out defalutValue))
            {
                // string maps to "" rather than null; value types get their zero value from
                // Activator, e.g. 0 for int or long, so a key holding that value counts as unset.
                defalutValue = type == typeof(string) ? string.Empty : Activator.CreateInstance(type);
                _cache[type] = defalutValue;
            }
            return defalutValue;
        }

        /// <summary>
        /// 缓存类型对应的表的基本信息
        /// </summary>
        private static ConcurrentDictionary<Type, Tuple<string, string, object>> _entityMap = new ConcurrentDictionary<Type, Tuple<string, string, object>>();
        /// <summary>
        /// Key default value per property type, shared by every entity type whose key has that
        /// type.
        /// </summary>
        private static ConcurrentDictionary<Type, object> _cache = new ConcurrentDictionary<Type, object>();
    }
}
