using System.Windows;

namespace Analysis.MainProgram.Help;

/// <summary>
/// 帮助窗口：显示 Markdown 文档（内嵌文本或文件）
/// </summary>
public partial class HelpWindow : Window
{
    /// <param name="content">Markdown 文本，或 isFilePath 时为文件路径</param>
    /// <param name="isFilePath">content 是否为文件路径</param>
    /// <param name="owner">父窗口（可选）</param>
    /// <param name="title">窗口标题</param>
    public HelpWindow(string content, bool isFilePath = false, Window? owner = null, string title = "帮助")
    {
        InitializeComponent();
        Title = title;
        if (owner is not null)
            Owner = owner;
        Viewer.Markdown = isFilePath ? File.ReadAllText(content) : content;
    }

    private void Close_Click(object sender, RoutedEventArgs e) => Close();
}
