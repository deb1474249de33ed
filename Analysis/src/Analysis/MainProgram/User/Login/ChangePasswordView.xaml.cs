/*
 * On activation, the change-password window becomes the view model's DataContext and gives it a
 * close callback. It also subscribes to ChangePasswordCommand results and, on success only, shows
 * the message and closes. Password boxes push their text into the view model on every change.
 */
using ReactiveUI;
using System;
using System.Reactive.Disposables.Fluent;

namespace Analysis.MainProgram.User.Login;

/// <summary>
/// 修改密码窗口（代码隐藏：设置 ViewModel + 响应式订阅 + 控件交互）
/// 命令逻辑在 ChangePasswordViewModel 中
/// </summary>
public partial class ChangePasswordView : ReactiveWindow<ChangePasswordViewModel>
{
	public ChangePasswordView()
	{
		InitializeComponent();

		this.WhenActivated(disposables =>
		{
			DataContext = ViewModel;
			// Assumes ViewModel was assigned before the window activates.
			ViewModel!.CloseAction = () => Close();

			ViewModel.ChangePasswordCommand.Subscribe(result =>
			{
				if (result.IsSuccess)
				{
					HandyControl.Controls.MessageBox.Show(
						result.Message, "修改成功",
						System.Windows.MessageBoxButton.OK,
						System.Windows.MessageBoxImage.Information);
					// Dispatcher.Invoke runs Close on the window's UI thread, whichever thread the
					// command result arrives on.
					Dispatcher.Invoke(() => Close());
				}
			}).DisposeWith(disposables);
		});
	}

	/// <summary>
	/// PasswordBox 不能绑定，密码在变更时交给视图模型
	/// </summary>
	private void PasswordBox_Changed(object sender, System.Windows.RoutedEventArgs e)
	{
		// Changes raised before a view model is assigned are dropped.
		if (ViewModel is null) return;
		// Any sender other than the old or new box is treated as the confirm box, so this handler
		// must be wired only to these three boxes.
		if (sender == OldPasswordBox) ViewModel.OldPassword = OldPasswordBox.Password;
		else if (sender == NewPasswordBox) ViewModel.NewPassword = NewPasswordBox.Password;
		else ViewModel.ConfirmNewPassword = ConfirmPasswordBox.Password;
	}
}
