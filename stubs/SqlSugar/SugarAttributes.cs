// Stand-in for SqlSugarCore (not served here): the table and column mapping attributes that the
// shared entities and DTOs carry. Nothing reads them in this solution; the real ORM maps with them.
using System;

namespace SqlSugar;

/// <summary>
/// Maps a class to a database table.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class SugarTable : Attribute
{
    public SugarTable(string tableName) => TableName = tableName;

    public string TableName { get; }
}

/// <summary>
/// Column mapping of a property.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class SugarColumn : Attribute
{
    public string? ColumnName { get; set; }
    public bool IsPrimaryKey { get; set; }
    public bool IsOnlyIgnoreUpdate { get; set; }
    public bool IsOnlyIgnoreInsert { get; set; }
}
