/*
 * Reads and writes routes, attractions, metadata rows and monthly log tables through NPoco. Routes
 * and attractions are linked by rows in a separate table that carry a route id, an attraction id
 * and a position. Reads order attraction ids by SubSequence, and saving a route deletes and
 * rewrites all its link rows. The UpdateOrInsert methods treat an id of 0 as new and let the
 * server assign it; any other id is updated, then inserted under that id if no row matched.
 * Callers get a Database from GetPocoDb and pass it to each method.
 */
using NPoco;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using TravelEntities;
using TravelEntities.Extersions;

namespace TravelDAL
{
    /// <summary>
    /// 数据库操作上下文
    /// </summary>
    public static class TravelDbContext
    {
        //==========================Poco数据库操作对象

        /// <summary>
        /// mysql数据库
        /// </summary>
        private static DatabaseType _DatabaseType = DatabaseType.MySQL;

        /// <summary>
        /// Process-wide switch, set through ForceUseLocalDb and read by GetPocoNewDb on every call.
        /// </summary>
        private static bool _ForceUseLocalMysqlOrMariaDb = false;

        /// <summary>
        /// 强制使用本地数据库
        /// </summary>
        public static bool ForceUseLocalDb
        {
            get { return _ForceUseLocalMysqlOrMariaDb; }
            set { _ForceUseLocalMysqlOrMariaDb = value; }
        }

        /// <summary>
        /// 生成剧本操作对象
        /// </summary>
        /// <param name="useLocalMysql"></param>
        /// <returns></returns>
        public static NPoco.Database GetPocoDb(UseDbPostionConst useLocalMysql = UseDbPostionConst.Auto)
        {
            // Delegates directly, so every call yields a new Database.
            return GetPocoNewDb(useLocalMysql);
        }

        /// <summary>
        /// 生成新对象
        /// </summary>
        /// <param name="useLocalMysql"></param>
        /// <returns></returns>
        public static NPoco.Database GetPocoNewDb(UseDbPostionConst useLocalMysql = UseDbPostionConst.Auto)
        {
            string connStr = string.Empty;
            if (useLocalMysql == UseDbPostionConst.Local || _ForceUseLocalMysqlOrMariaDb)
            {
                //使用本地
                connStr = TravelConnection.CreateDbConnectionString(TravelConnection.DefaultMasterDatabaseName);
            }
            else { connStr = TravelConnection.CreateDbConnectionString(TravelConnection.DefaultMasterDatabaseName); }
            // Each call returns a new Database over a new connection string for the default master
            // database; the caller disposes it.
            return new NPoco.Database(connStr, _DatabaseType, TravelConnection.DbFactory);
        }

        /// <summary>
        /// 生成剧本操作
        /// </summary>
        /// <param name="conn"></param>
        /// <returns></returns>
        private static NPoco.Database getPocoDatabase(DbConnection conn)
        {
            return new NPoco.Database(conn, DatabaseType.MySQL);
        }

        /// <summary>
        /// 读取线路信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="routeId"></param>
        /// <returns></returns>
        public static TravelRouteEntity ReadRoute(Database db, int routeId)
        {
            //先读取线路信息
            TravelRouteEntity route = db.FirstOrDefault<TravelRouteEntity>("WHERE RouteId=@0", routeId);

            // SQL that starts with WHERE lets NPoco build the SELECT from the entity's table
            // mapping. When no route matches, null is returned and no attraction query runs.
            if (route != null)
            {
                //依次读取每个景点
                route.SceneryIdList = db.Fetch<TravelRouteSceneryEntity>("WHERE RouteId=@0",
                    route.RouteId).OrderBy(x => x.SubSequence).Select(x => x.SceneryId).ToList();
            }
            return route;
        }

        /// <summary>
        /// 读取出所有线路
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public static IList<TravelRouteEntity> ReadRouteList(Database db)
        {
            // Returns every route row; SceneryIdList and SceneryIdListString are not filled.
            return db.Fetch<TravelRouteEntity>();
        }

        /// <summary>
        /// 读取出所有线路(包含景点Id列表)
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public static IList<TravelRouteEntity> ReadRouteWithSceneryList(Database db)
        {
            // Issues one extra query per route to load its attractions.
            var list = db.Fetch<TravelRouteEntity>();
            if (list != null)
            {
                foreach (var route in list)
                {
                    //依次读取每个景点
                    route.SceneryIdList = db.Fetch<TravelRouteSceneryEntity>("WHERE RouteId=@0",
                        route.RouteId).OrderBy(x => x.SubSequence).Select(x => x.SceneryId).ToList();

                    // Builds a comma-joined copy of the ordered ids, e.g. [4, 7, 9] gives "4,7,9";
                    // an empty or null list leaves "".
                    route.SceneryIdListString = string.Empty;
                    if (route.SceneryIdList != null && route.SceneryIdList.Count > 0)
                    {
                        foreach (var s_id in route.SceneryIdList)
                        {
                            if (!string.IsNullOrEmpty(route.SceneryIdListString))
                                route.SceneryIdListString += ",";
                            route.SceneryIdListString += s_id;
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// 创建/更新线路
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public static bool UpdateOrInsertRoute(Database db, TravelRouteEntity obj)
        {
            // For id 0, the value Insert returns is converted with ToDbInt and stored back as the
            // route id. Otherwise the row is updated, and if no row matched it is inserted under
            // the given id with autoIncrement false.
            if (obj.RouteId == 0)
                obj.RouteId = (db.Insert(obj)).ToDbInt();
            else
            {
                if (db.Update(obj) == 0)
                    db.Insert("tbltravelroute", "RouteId", false, obj);
            }
            // IDs parsed from the string are appended to any already in SceneryIdList, and tokens
            // that do not parse as ints are skipped. A null SceneryIdList is started empty here.
            if (!string.IsNullOrEmpty(obj.SceneryIdListString))
            {
                obj.SceneryIdList = obj.SceneryIdList ?? new List<int>();
                // Example: a SceneryIdList of [5] and the string "3,x,5" give [5, 3, 5] after this
                // loop, which Distinct below reduces to [5, 3]. A route read by
                // ReadRouteWithSceneryList carries both forms, and saving it adds each id twice
                // before Distinct removes the copies.
                var strs = obj.SceneryIdListString.Split(',');
                foreach (var s in strs)
                {
                    //解析景点ID列表
                    int id = 0;
                    if (int.TryParse(s, out id))
                    {
                        obj.SceneryIdList.Add(id);
                    }
                }
            }
            // A null SceneryIdList with no string leaves the stored attractions untouched, but an
            // empty list deletes them all. The delete and the inserts are not wrapped in a
            // transaction here.
            if (obj.SceneryIdList != null)
            {
                //先删除该线路所有景点
                db.Delete<TravelRouteSceneryEntity>("WHERE RouteId=@0", obj.RouteId);
                //再添加景点
                obj.SceneryIdList = obj.SceneryIdList.Distinct().ToList();
                // Distinct keeps first occurrences in order, and each id is inserted with its
                // 1-based position, so [5, 3] writes 5 with 1 and 3 with 2.
                for (int i = 0; i < obj.SceneryIdList.Count; i++)
                {
                    TravelRouteSceneryEntity rs = new TravelRouteSceneryEntity(obj.RouteId, obj.SceneryIdList[i], i + 1);
                    db.Insert(rs);
                }
            }
            // Always true; any failure arrives as an exception instead.
            return true;
        }

        /// <summary>
        /// 删除线路
        /// </summary>
        /// <param name="db"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static bool DeleteRoute(Database db, TravelRouteEntity obj)
        {
            return DeleteRoute(db, obj.RouteId);
        }

        public static bool DeleteRoute(Database db, int routeId)
        {
            // Link rows go first and are removed even when no route row exists; the result reports
            // only whether the route row was deleted.
            db.Delete<TravelRouteSceneryEntity>("WHERE RouteId=@0", routeId);
            return db.Delete<TravelRouteEntity>("WHERE RouteId=@0", routeId) > 0;
        }

        /// <summary>
        /// 读取某一景点
        /// </summary>
        /// <param name="db"></param>
        /// <param name="sceneryId"></param>
        /// <returns></returns>
        public static TravelSceneryEntity ReadScenery(Database db, int sceneryId)
        {
            return db.FirstOrDefault<TravelSceneryEntity>("WHERE SceneryId=@0", sceneryId);
        }

        /// <summary>
        /// 读取某一线路下的景点列表(按顺序)
        /// </summary>
        /// <param name="db"></param>
        /// <param name="routeId"></param>
        /// <returns></returns>
        public static IList<TravelSceneryEntity> ReadSceneryList(Database db, int routeId)
        {
            // The WHERE on X.RouteId drops attractions with no link row, so only those on the
            // route come back, in position order, with X.SubSequence selected alongside the
            // attraction columns.
            return db.Fetch<TravelSceneryEntity>("SELECT X.SubSequence,S.* FROM tbltravelscenery S LEFT JOIN tbltravelroutescenery X ON(S.SceneryId = X.SceneryId) WHERE X.RouteId = @0 ORDER BY X.SubSequence", routeId);
        }

        /// <summary>
        /// 按名称模糊查询景点列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="sceneryNameFilter"></param>
        /// <returns></returns>
        public static IList<TravelSceneryEntity> ReadSceneryList(Database db, string sceneryNameFilter)
        {
            // The filter is wrapped in % on both sides. Any % or _ inside it acts as a wildcard,
            // and a null filter becomes %% and matches every non-null name.
            return db.Fetch<TravelSceneryEntity>("WHERE SceneryName LIKE @0", "%" + sceneryNameFilter + "%");
        }

        /// <summary>
        /// 读取某一范围内景点列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="lat"></param>纬度
        /// <param name="lng"></param>经度
        /// <param name="r"></param>半径  （米）
        /// <returns></returns>
        public static IList<TravelSceneryEntity> ReadSceneryList(Database db, double lat, double lng, int r)
        {
            const double __oneMeterLng = 0.000010335;
            const double __oneMeterLat = 0.000010335;
            // Each axis is compared separately, which gives a box rather than a circle; e.g. r =
            // 1000 allows a difference of 0.010335 in longitude and in latitude. Longitude binds
            // to @0 and latitude to @2.
            return db.Fetch<TravelSceneryEntity>("WHERE ABS(Longitude - @0) < @1 And ABS(Latitude - @2) < @3", lng, r * __oneMeterLng, lat, r * __oneMeterLat);
        }

        /// <summary>
        /// 读取所有景点
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public static IList<TravelSceneryEntity> ReadSceneryList(Database db)
        {
            return db.Fetch<TravelSceneryEntity>();
        }

        /// <summary>
        /// 创建/更新景点
        /// </summary>
        /// <param name="db"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static TravelSceneryEntity UpdateOrInsertScenery(Database db, TravelSceneryEntity obj)
        {
            // Follows the same id-0 rule as UpdateOrInsertRoute; the returned object carries the
            // assigned or given id.
            if (obj.SceneryId == 0)
                obj.SceneryId = (db.Insert(obj)).ToDbInt();
            else
            {
                if (db.Update(obj) == 0)
                    db.Insert("tbltravelscenery", "SceneryId", false, obj);
            }
            return obj;
        }

        /// <summary>
        /// 删除景点
        /// </summary>
        /// <param name="db"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static bool DeleteScenery(Database db, TravelSceneryEntity obj)
        {
            return DeleteScenery(db, obj.SceneryId);
        }

        public static bool DeleteScenery(Database db, int sceneryId)
        {
            // Deletes only the attraction row; link rows that point at it are left in place.
            return db.Delete<TravelSceneryEntity>("WHERE SceneryId=@0", sceneryId) > 0;
        }

        /// <summary>
        /// 读取旅行Meta
        /// </summary>
        /// <param name="db"></param>
        /// <param name="travelMetaId"></param>
        /// <returns></returns>
        public static TravelMetaEntity ReadTravelMeta(Database db, int travelMetaId)
        {
            return db.FirstOrDefault<TravelMetaEntity>("WHERE TravelMetaId=@0", travelMetaId);
        }

        /// <summary>
        /// 读取指定线路的所属Meta列表
        /// </summary>
        /// <param name="db"></param> 数据库
        /// <param name="routeId"></param>线路Id
        /// <returns></returns>
        public static IList<TravelMetaEntity> ReadTravelRouteMetaList(Database db, int routeId)
        {
            // Routes and attractions share the metadata table and are told apart by ObjectKind,
            // which is compared against the enum's int value.
            return db.Fetch<TravelMetaEntity>("WHERE ObjectKind=@0 And ObjectId=@1",
                (int)TravelMetaKindConst.Route, routeId);
        }

        /// <summary>
        /// 读取指定线路的所属Meta列表
        /// </summary>
        /// <param name="db"></param> 数据库
        /// <param name="routeId"></param>线路Id
        /// <param name="metaKey"></param> Key
        /// <returns></returns>
        public static IList<TravelMetaEntity> ReadTravelRouteMetaList(Database db, int routeId, string metaKey)
        {
            // metaKey narrows the result to one key, which can still match several rows.
            return db.Fetch<TravelMetaEntity>("WHERE ObjectKind=@0 And ObjectId=@1 And MetaKey=@2",
                (int)TravelMetaKindConst.Route, routeId, metaKey);
        }

        /// <summary>
        /// 读取指定景点的所属Meta列表
        /// </summary>
        /// <param name="db"></param> 数据库
        /// <param name="sceneryId"></param>景点Id
        /// <returns></returns>
        public static IList<TravelMetaEntity> ReadTravelSceneryMetaList(Database db, int sceneryId)
        {
            return db.Fetch<TravelMetaEntity>("WHERE ObjectKind=@0 And ObjectId=@1",
                (int)TravelMetaKindConst.Scenery, sceneryId);
        }

        /// <summary>
        /// 读取指定景点的所属Meta列表
        /// </summary>
        /// <param name="db"></param> 数据库
        /// <param name="sceneryId"></param>景点Id
        /// <param name="metaKey"></param> Key
        /// <returns></returns>
        public static IList<TravelMetaEntity> ReadTravelSceneryMetaList(Database db, int sceneryId, string metaKey)
        {
            return db.Fetch<TravelMetaEntity>("WHERE ObjectKind=@0 And ObjectId=@1 And MetaKey=@2",
                (int)TravelMetaKindConst.Scenery, sceneryId, metaKey);
        }

        /// <summary>
        /// 创建/更新旅行Meta
        /// </summary>
        /// <param name="db"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static TravelMetaEntity UpdateOrInsertTravelMeta(Database db, TravelMetaEntity obj)
        {
            // Follows the same id-0 rule, with tbltravelmeta as the table for the fallback insert.
            if (obj.TravelMetaId == 0)
                obj.TravelMetaId = (db.Insert(obj)).ToDbInt();
            else
            {
                if (db.Update(obj) == 0)
                    db.Insert("tbltravelmeta", "TravelMetaId", false, obj);
            }
            return obj;
        }

        /// <summary>
        /// 删除旅行Meta
        /// </summary>
        /// <param name="db"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static bool DeleteTravelMeta(Database db, TravelMetaEntity obj)
        {
            return DeleteTravelMeta(db, obj.TravelMetaId);
        }

        public static bool DeleteTravelMeta(Database db, TravelMetaKindConst objectKind, int objectId)
        {
            // Removes all metadata rows of the object and is true when at least one went.
            return db.Delete<TravelMetaEntity>("WHERE ObjectKind=@0 And ObjectId=@1", objectKind, objectId) > 0;
        }

        public static bool DeleteTravelMeta(Database db, TravelMetaKindConst objectKind, int objectId, string metaKey)
        {
            return db.Delete<TravelMetaEntity>("WHERE ObjectKind=@0 And ObjectId=@1 And MetaKey=@2", objectKind, objectId, metaKey) > 0;
        }

        public static bool DeleteTravelMeta(Database db, int travelMetaId)
        {
            return db.Delete<TravelMetaEntity>("WHERE TravelMetaId=@0", travelMetaId) > 0;
        }

        /// <summary>
        /// 日志记录
        /// </summary>
        /// <param name="db"></param>
        /// <param name="log"></param>
        public static void WriteLog(Database db, WeixinLogEntity log)
        {
            // One table per calendar month: the year and month of today's date, as six digits, are
            // appended to tblweixinlog_.
            string tableNameNow = string.Format("tblweixinlog_{0:yyyyMM}", DateTime.Today);
            try
            {
                //有可能不存在该月的日志表
                db.Insert(tableNameNow, "SequenceNo", log);
            }
            catch (Exception)
            {
                //创建该月日志
                db.Execute("CREATE TABLE " + tableNameNow + " LIKE tblweixinlog");
                // Any failure of the first insert leads to the CREATE TABLE, which copies the
                // structure of tblweixinlog. If the monthly table already exists, the CREATE
                // throws and that exception goes to the caller.
                db.Insert(tableNameNow, "SequenceNo", log);
            }

        }
    }
}
