/*
 * Runs the login window and hands its logic to a LoginViewModel. Each password edit copies the
 * secure password into the view model. On activation the window binds to the view model and routes
 * results from both the login command and the automatic login stream to one handler. That handler
 * closes the window on success or shows a warning with the message on failure. A link opens the
 * embedded user agreement in a modal help window, and closing the login window disposes the view
 * model.
 */
using System;
using System.Reactive.Disposables.Fluent;
using System.Windows;
using ReactiveUI;
using Analysis.MainProgram.Core;
using Analysis.MainProgram.Help;
using MessageBox = HandyControl.Controls.MessageBox;
using TaskExtensions = Analysis.MainProgram.Core.TaskExtensions;

namespace Analysis.MainProgram.User.Login
{
    public partial class LoginView : ReactiveWindow<LoginViewModel>
    {
        /// <summary>
        /// True only while the agreement dialog is open, so a second click during that time does
        /// nothing.
        /// </summary>
        private bool _agreementWindowOpen;

        public LoginView()
        {
            InitializeComponent();
            // PasswordBox exposes no bindable password, so each change pushes the current
            // SecurePassword into the view model by hand.
            Password.PasswordChanged += (_, _) => ViewModel!.Password = Password.SecurePassword;

            this.WhenActivated(disposables =>
            {
                // The DataContext is set here, on activation, so the XAML bindings pick up the
                // view model assigned to the window.
                DataContext = ViewModel;

                // Manual and automatic logins share OnLoginResult so both close or warn the same
                // way, and both subscriptions end with the activation's disposables.
                ViewModel!.LoginCommand.Subscribe(OnLoginResult).DisposeWith(disposables);
                ViewModel!.AutoLoginResults.Subscribe(OnLoginResult).DisposeWith(disposables);

                // This is not awaited, so activation is not held up. Both result subscriptions
                // above already exist before it starts.
                ViewModel!.InitializeOnActivatedAsync().FireAndForgetSafe();

                Closed += (s, e) =>
                {
                    ViewModel?.Dispose();
                };
            });
        }

        private void OnLoginResult(LoginResult result)
        {
            if (result.IsSuccess)
            {
                // Results may arrive off the UI thread, so Close is sent through the window's
                // Dispatcher.
                Dispatcher.Invoke(Close);
            }
            else
            {
                // On failure the window stays open so the user can try again.
                MessageBox.Show(result.Message, "登录失败", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void LinkAgreement_Click(object sender, RoutedEventArgs e)
        {
            // 防止重复打开
            if (_agreementWindowOpen)
                return;

            // 用户协议文档（内嵌，避免依赖运行期文件路径）。
            const string agreementMarkdown =
                "# 用户协议\n" +
                "\n" +
                "> 版本：v1.0（2026-09-15）\n" +
                ">\n" +
                "> **请您在注册前仔细阅读本协议。** 您勾选「我已阅读并同意《用户协议》」并完成注册，即视为已充分理解并接受本协议的全部条款。\n" +
                "\n" +
                "---\n" +
                "\n" +
                "## 一、软件性质声明\n" +
                "\n" +
                "1. 本软件是一款**数据分析与信息展示工具**，仅提供行情数据的采集、整理、图表展示与指标计算等功能。\n" +
                "2. 本软件**不具备证券投资咨询业务资格**，不提供任何形式的证券投资咨询服务。软件的全部输出内容（包括但不限于选股结果、指标数值、评分、策略信号）均为基于公开数据与固定算法的计算结果，**不构成任何投资建议、收益承诺或买卖依据**。\n" +
                "\n" +
                "## 二、风险提示\n" +
                "\n" +
                "> **股市有风险，投资需谨慎。**\n" +
                "\n" +
                "1. 证券市场受宏观经济、政策、流动性等多重因素影响，价格波动剧烈，存在本金亏损的全部可能。\n" +
                "2. 软件基于**历史数据**进行计算，过往表现不代表未来收益，任何指标与模型都存在失效风险。\n" +
                "3. 数据来源包含第三方接口，可能存在延迟、缺失或错误，**请以证券交易机构的官方数据为准**。\n" +
                "\n" +
                "## 三、免责条款\n" +
                "\n" +
                "1. 用户基于本软件输出内容做出的任何投资决策，以及由此产生的**全部盈亏与后果，由用户自行承担**，与软件开发者、运营方及相关方无关。\n" +
                "2. 因数据源故障、网络中断、系统停机、软件缺陷等原因导致的数据错误或无法使用，软件方不承担由此产生的任何直接或间接损失。\n" +
                "3. 因不可抗力（自然灾害、政策变化、交易所规则调整、第三方服务中断等）造成的服务中断或数据异常，软件方不承担责任。\n" +
                "4. 本软件不代客理财、不接触用户资金、不提供任何形式的资金托管或交易执行服务；用户的证券账户与资金操作均在合法券商渠道完成。\n" +
                "\n" +
                "## 四、使用规范\n" +
                "\n" +
                "1. 用户应遵守所在地区法律法规，不得将本软件用于任何非法用途。\n" +
                "2. 未经授权，不得对本软件进行反向工程、批量数据爬取、转售或商业性二次分发。\n" +
                "\n" +
                "## 五、协议的生效与变更\n" +
                "\n" +
                "1. 本协议自用户勾选同意并完成注册之日起生效。\n" +
                "2. 软件方有权适时修订本协议，修订后的协议将在软件内公示；用户继续使用本软件即视为接受修订后的协议，**若不同意修订内容，请停止使用本软件**。";

            _agreementWindowOpen = true;
            try
            {
                // 以模态窗体展示（复用帮助页 Markdown 渲染能力）。
                var window = new HelpWindow(agreementMarkdown, isFilePath: false, title: "用户协议")
                {
                    Owner = this,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                };
                window.ShowDialog();
            }
            finally
            {
                // The finally block clears the flag even if the dialog throws, so the link keeps
                // working.
                _agreementWindowOpen = false;
            }
        }
    }

    /// <summary>
    /// Both login paths report through this type. Only IsSuccess and Message are read in this view.
    /// </summary>
    public class LoginResult
    {
        public bool IsSuccess { get; set; }
        public string Message { get; set; } = string.Empty;
        public string UserName { get; set; } = string.Empty;
    }
}
