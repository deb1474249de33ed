/*
 * View model for the text input dialog. It holds the title and message text, and ClickCommand
 * turns its parameter into IsSuccess and emits it so the view can close.
 */
using System;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Splat;

namespace Analysis.Common.Dialog;

public partial class DialogTextBoxViewModel : ReactiveObject, IDisposable
{
    #region 私有字段

    private readonly CompositeDisposable _disposables = new();
    private readonly ILogger<DialogTextBoxViewModel> _logger;

    [Reactive]
    private string _title = "提示信息";

    [Reactive]
    private string _messageInfo = "";
    #endregion

    public bool IsSuccess { get; set; }

    public ReactiveCommand<object, bool> ClickCommand { get; }

    public DialogTextBoxViewModel() : this(null)
    {
    }

    public DialogTextBoxViewModel(ILogger<DialogTextBoxViewModel> logger)
    {
        // The parameterless constructor passes null, so it needs a logger registered with Splat,
        // or construction throws.
        _logger = logger ?? Locator.Current.GetService<ILogger<DialogTextBoxViewModel>>() ?? throw new InvalidOperationException("无法获取 ILogger<DialogTextBoxViewModel> 实例");
        ClickCommand = ReactiveCommand.CreateFromTask<object, bool>(ExecuteClickAsync);
    }

    private async Task<bool> ExecuteClickAsync(object isSuccess)
    {
        // A null parameter becomes false and strings such as "True" parse, but any other
        // non-boolean string throws FormatException.
        IsSuccess = Convert.ToBoolean(isSuccess);
        return IsSuccess;
    }

    public void Dispose()
    {
        _disposables?.Dispose();
    }
}
