/*
 * Generic data access for entity type T through the tcEntities context. Each method opens its own
 * context and disposes it before returning, so the entities it returns are detached. A change has
 * to go back through Insert, Update or Delete, which attach the entity with the matching state and
 * save. Reads are by key, by raw SQL, or by a query built from an example entity's set properties.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Reflection;
using Model;

namespace Common
{
    /// <summary>
    /// 通用数据访问，每次操作使用一个新的数据库上下文
    /// </summary>
    public class BaseDao<T> where T : class
    {
        /// <summary>
        /// 按主键取实体
        /// </summary>
        public T GetById(int id)
        {
            using (tcEntities db = new tcEntities())
            {
                // Find takes the key value and returns null when no row has it.
                return db.Set<T>().Find(id);
            }
        }

        /// <summary>
        /// 按SQL取实体列表
        /// </summary>
        public List<T> GetListBySql(string sql)
        {
            using (tcEntities db = new tcEntities())
            {
                // Columns are mapped to T's properties by name, and the results are not tracked by
                // the context.
                return db.Database.SqlQuery<T>(sql).ToList();
            }
        }

        /// <summary>
        /// 按示例实体中已赋值（非null、非默认值）的属性查询第一条
        /// </summary>
        public T GetEntityByQuery(T entity)
        {
            List<string> conditions = new List<string>();
            List<object> values = new List<object>();
            foreach (PropertyInfo property in typeof(T).GetProperties())
            {
                object value = property.GetValue(entity);
                // A property becomes a condition only if it is non-null and, for a value type,
                // differs from the type's default, so 0 or false can never be searched for. For
                // new Sys_Admin { adminName = "a" } only adminName qualifies, because id and
                // roleId are 0.
                if (value != null && !(property.PropertyType.IsValueType && value.Equals(Activator.CreateInstance(property.PropertyType))))
                {
                    // Values are passed as parameters @p0, @p1 and so on, in property order. The
                    // column names come from property names and the table name from the type name.
                    conditions.Add("[" + property.Name + "] = @p" + values.Count);
                    values.Add(value);
                }
            }
            // With no conditions there is no where clause, and the first row of the whole table is
            // returned.
            string sql = "select * from [" + typeof(T).Name + "]" + (conditions.Count == 0 ? "" : " where " + string.Join(" and ", conditions));
            using (tcEntities db = new tcEntities())
            {
                // FirstOrDefault gives null when nothing matches. AsNoTracking keeps the row out
                // of the context.
                return db.Set<T>().SqlQuery(sql, values.ToArray()).AsNoTracking().FirstOrDefault();
            }
        }

        /// <summary>
        /// 新增，成功后实体的主键已赋值
        /// </summary>
        public bool Insert(T entity)
        {
            return Save(entity, EntityState.Added);
        }

        /// <summary>
        /// 修改
        /// </summary>
        public bool Update(T entity)
        {
            return Save(entity, EntityState.Modified);
        }

        /// <summary>
        /// 删除
        /// </summary>
        public bool Delete(T entity)
        {
            return Save(entity, EntityState.Deleted);
        }

        /// <summary>
        /// 执行删除SQL，返回删除的行数
        /// </summary>
        public int DeleteRangeSql(string sql)
        {
            using (tcEntities db = new tcEntities())
            {
                // Runs any SQL statement, not only deletes, and returns the row count the database
                // reports.
                return db.Database.ExecuteSqlCommand(sql);
            }
        }

        /// <summary>
        /// Attaches the entity to a fresh context in the given state and saves, returning true when
        /// at least one row changed. Modified writes every column, and Deleted needs the key set on
        /// the entity.
        /// </summary>
        private bool Save(T entity, EntityState state)
        {
            using (tcEntities db = new tcEntities())
            {
                db.Entry(entity).State = state;
                return db.SaveChanges() > 0;
            }
        }
    }
}
