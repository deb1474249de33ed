/*
 * Generic response shapes: a page of items and an operation outcome with a success flag and
 * message.
 */
using System.Collections.Generic;

namespace MainService.Shared.Dtos.Admin;

/// <summary>分页结果</summary>
public class AdminPageResult<T>
{
    public List<T> Items { get; set; } = new();
}

/// <summary>操作结果</summary>
public class AdminResultDto
{
    public bool Succeeded { get; set; }
    public string? Message { get; set; }
}
