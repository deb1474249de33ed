namespace MainService.Shared.Dtos.Common;

/// <summary>
/// 统一响应包裹模型
/// </summary>
public class ResponseDto<T>
{
    /// <summary>是否成功</summary>
    public bool Succeeded { get; set; }
    /// <summary>错误信息</summary>
    public string? Errors { get; set; }
    /// <summary>状态码</summary>
    public int StatusCode { get; set; }
    /// <summary>业务数据</summary>
    public T? Data { get; set; }
}
