// Stand-in for the SqlSugar ORM (SqlSugarCore), which the package registry here does not serve.
// It holds only the members this library calls and opens no database.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace SqlSugar
{
    /// <summary>
    /// The kind of database a connection targets.
    /// </summary>
    public enum DbType
    {
        MySql,
        SqlServer,
        Sqlite,
        Oracle,
        PostgreSQL
    }

    /// <summary>
    /// The settings a client connects with.
    /// </summary>
    public class ConnectionConfig
    {
        public DbType DbType { get; set; }
        public string ConnectionString { get; set; }
        public bool IsAutoCloseConnection { get; set; }
        public List<SlaveConnectionConfig> SlaveConnectionConfigs { get; set; }
    }

    /// <summary>
    /// A read replica and its share of the reads.
    /// </summary>
    public class SlaveConnectionConfig
    {
        public string ConnectionString { get; set; }
        public int HitRate { get; set; }
    }

    /// <summary>
    /// A database client, kept with the settings it was built from.
    /// </summary>
    public class SqlSugarClient
    {
        public SqlSugarClient(ConnectionConfig config)
        {
            CurrentConnectionConfig = config;
        }

        public ConnectionConfig CurrentConnectionConfig { get; }
        public AopProvider Aop { get; } = new AopProvider();
    }

    /// <summary>
    /// Hooks the client calls around its work.
    /// </summary>
    public class AopProvider
    {
        /// <summary>
        /// Called for each column of an entity the client writes.
        /// </summary>
        public Action<object, DataFilterModel> DataExecuting { get; set; }
    }

    /// <summary>
    /// The kind of write a column is part of.
    /// </summary>
    public enum DataFilterType
    {
        InsertByObject,
        UpdateByObject,
        DeleteByObject
    }

    /// <summary>
    /// The entity property behind a column.
    /// </summary>
    public class EntityColumnInfo
    {
        public PropertyInfo PropertyInfo { get; set; }
    }

    /// <summary>
    /// One column of an entity being written.
    /// </summary>
    public class DataFilterModel
    {
        public string PropertyName { get; set; }
        public DataFilterType OperationType { get; set; }
        public EntityColumnInfo EntityColumnInfo { get; set; }
        public object EntityValue { get; set; }

        /// <summary>
        /// Sets this column's property on the entity.
        /// </summary>
        public void SetValue(object value)
        {
            EntityColumnInfo.PropertyInfo.SetValue(EntityValue, value);
        }
    }
}
