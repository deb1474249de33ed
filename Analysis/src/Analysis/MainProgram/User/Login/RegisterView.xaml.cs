/*
 * Hosts the registration window and wires it to its view model when the window is activated. On
 * activation the view model becomes the data context, its close callback is set to close this
 * window, and each successful result from the register command closes the window. The password
 * boxes push their text into the view model by hand, and the agreement link opens a modal help
 * window. Closing the window disposes the view model, which stops any running resend countdown.
 */
using Analysis.MainProgram.Help;
using ReactiveUI;
using System.Reactive.Disposables.Fluent;
using System.Windows;

namespace Analysis.MainProgram.User.Login
{
    /// <summary>
    /// RegisterView.xaml 的交互逻辑
    /// </summary>
    public partial class RegisterView : ReactiveWindow<RegisterViewModel>
    {
        public RegisterView()
        {
            InitializeComponent();

            // The subscription is tied to the activation disposables, so it is released when the
            // view deactivates instead of living as long as the view model.
            this.WhenActivated(disposables =>
            {
                DataContext = ViewModel;

                ViewModel!.CloseAction = () => Close();

                // 注册成功后关闭窗口
                ViewModel!.RegisterCommand.Subscribe(result =>
                {
                    if (result.IsSuccess)
                    {
                        // Dispatcher.Invoke runs the close on the window's UI thread whichever
                        // thread delivers the command result.
                        Dispatcher.Invoke(() => Close());
                    }
                })
                .DisposeWith(disposables);
            });

            // Dispose cancels the view model's countdown token, so a resend countdown still
            // running ends when the window closes.
            Closed += (s, e) => ViewModel?.Dispose();
        }

        /// <summary>
        /// PasswordBox 不能绑定，密码在变更时交给视图模型
        /// </summary>
        private void PasswordBox_Changed(object sender, RoutedEventArgs e)
        {
            if (ViewModel is null) return;
            // Both password boxes share this handler, and the sender decides which view model
            // property receives the text.
            if (sender == PasswordBox) ViewModel.Password = PasswordBox.Password;
            else ViewModel.ConfirmPassword = ConfirmPasswordBox.Password;
        }

        /// <summary>正在打开的用户协议窗口标志，防止重复打开（弹窗等待期间再次点击）</summary>
        private bool _agreementWindowOpen;

        /// <summary>
        /// 点击「用户协议」超链接：以模态方式弹出内置帮助窗口显示用户协议
        /// </summary>
        private void LinkAgreement_Click(object sender, RoutedEventArgs e)
        {
            // ShowDialog does not return until the help window closes, so the flag stays set for
            // that whole span and a second click on the link in the meantime returns here.
            if (_agreementWindowOpen)
            {
                return;
            }

            _agreementWindowOpen = true;
            try
            {
                var helpWindow = new HelpWindow("# 用户协议\n\n> 版本：v1.0（2026-09-15）\n>\n> **请您在注册前仔细阅读本协议。** 您勾选「我已阅读并同意《用户协议》」并完成注册，即视为已充分理解并接受本协议的全部条款。\n\n---\n\n## 一、软件性质声明\n\n1. 本软件是一款**数据分析与信息展示工具**，仅提供行情数据的采集、整理、图表展示与指标计算等功能。\n2. 本软件**不具备证券投资咨询业务资格**，不提供任何形式的证券投资咨询服务。软件的全部输出内容（包括但不限于选股结果、指标数值、评分、策略信号）均为基于公开数据与固定算法的计算结果，**不构成任何投资建议、收益承诺或买卖依据**。\n\n## 二、风险提示\n\n> **股市有风险，投资需谨慎。**\n\n1. 证券市场受宏观经济、政策、流动性等多重因素影响，价格波动剧烈，存在本金亏损的全部可能。\n2. 软件基于**历史数据**进行计算，过往表现不代表未来收益，任何指标与模型都存在失效风险。\n3. 数据来源包含第三方接口，可能存在延迟、缺失或错误，**请以证券交易机构的官方数据为准**。\n\n## 三、免责条款\n\n1. 用户基于本软件输出内容做出的任何投资决策，以及由此产生的**全部盈亏与后果，由用户自行承担**，与软件开发者、运营方及相关方无关。\n2. 因数据源故障、网络中断、系统停机、软件缺陷等原因导致的数据错误或无法使用，软件方不承担由此产生的任何直接或间接损失。\n3. 因不可抗力（自然灾害、政策变化、交易所规则调整、第三方服务中断等）造成的服务中断或数据异常，软件方不承担责任。\n4. 本软件不代客理财、不接触用户资金、不提供任何形式的资金托管或交易执行服务；用户的证券账户与资金操作均在合法券商渠道完成。\n\n## 四、使用规范\n\n1. 用户应遵守所在地区法律法规，不得将本软件用于任何非法用途。\n2. 未经授权，不得对本软件进行反向工程、批量数据爬取、转售或商业性二次分发。\n\n## 五、协议的生效与变更\n\n1. 本协议自用户勾选同意并完成注册之日起生效。\n2. 软件方有权适时修订本协议，修订后的协议将在软件内公示；用户继续使用本软件即视为接受修订后的协议，**若不同意修订内容，请停止使用本软件**。", false, null, "用户协议")
                {
                    Owner = this,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };
                _ = helpWindow.ShowDialog();
            }
            finally
            {
                // Clearing the flag in finally lets the link open the window again even if
                // creating or showing it throws.
                _agreementWindowOpen = false;
            }
        }
    }
}
