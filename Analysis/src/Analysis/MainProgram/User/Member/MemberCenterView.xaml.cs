/*
 * The member-center window only sets DataContext and a close callback; the view model does the
 * work. It loads the caller's membership once on construction and again on each RefreshCommand,
 * fetching it through AuthApi.GetWithTokenAsync. ApplyData then turns the DTO into level text and
 * colour, expiry text and tip, and a list of MemberRecordDisplay rows. IsLoading blocks
 * overlapping refreshes, and failures show in ErrorMessage with LevelText set to a failure label.
 */
using Analysis.Common.Core;
using Analysis.MainProgram.User.Login;
using MainService.Shared.Dtos.Member;
using MainService.Shared.Modules.User;
using ReactiveUI;
using RxVoid = ReactiveUI.Primitives.RxVoid;
using ReactiveUI.SourceGenerators;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace Analysis.MainProgram.User.Member;

/// <summary>
/// 会员中心窗口
/// </summary>
public partial class MemberCenterView : ReactiveWindow<MemberCenterViewModel>
{
	public MemberCenterView()
	{
		InitializeComponent();

		this.WhenActivated(disposables =>
		{
			DataContext = ViewModel;
			// CloseCommand calls this callback; until activation it is null and closing does
			// nothing.
			ViewModel!.CloseAction = () => Close();
		});
	}
}

/// <summary>
/// UI 展示专用的会员记录
/// </summary>
public class MemberRecordDisplay
{
	/// <summary>
	/// 套餐类型展示
	/// </summary>
	public string PlanName { get; set; } = string.Empty;

	/// <summary>
	/// 状态展示
	/// </summary>
	public string StatusText { get; set; } = string.Empty;

	/// <summary>
	/// 开始时间（已格式化）
	/// </summary>
	public string StartText { get; set; } = string.Empty;

	/// <summary>
	/// 到期时间（已格式化）
	/// </summary>
	public string EndText { get; set; } = string.Empty;

	/// <summary>
	/// 剩余天数文本
	/// </summary>
	public string DaysLeftText { get; set; } = string.Empty;

	/// <summary>
	/// 支付方式展示
	/// </summary>
	public string PaymentText { get; set; } = string.Empty;
}

/// <summary>
/// 会员中心 ViewModel
/// </summary>
public partial class MemberCenterViewModel : ReactiveObject
{
	/// <summary>
	/// Fetched with the token client and read as a MyMembershipDto.
	/// </summary>
	private const string MyMembershipPath = "api/member/my";

	/// <summary>
	/// 会员等级颜色映射（角色颜色）
	/// </summary>
	private static readonly Dictionary<string, string> LevelColors = new()
	{
		["premium_vip"] = "#D4A017",
		["premium_pro"] = "#2563EB",
		["premium_standard"] = "#059669",
		["admin"] = "#7C3AED",
		["free_user"] = "#64748B"
	};

	/// <summary>
	/// The ReactiveUI source generator creates a public notifying property for each of these
	/// fields; the initial values show until the first load finishes.
	/// </summary>
	[Reactive] private bool _isLoading;
	[Reactive] private string _errorMessage = string.Empty;
	[Reactive] private string _userName = string.Empty;
	[Reactive] private string _levelText = "加载中";
	[Reactive] private string _levelColorText = "#64748B";
	[Reactive] private string _roleDisplay = string.Empty;
	[Reactive] private string _expiryText = string.Empty;
	[Reactive] private string _expiryTip = string.Empty;
	[Reactive] private string _expiryTipColor = "#D97706";
	[Reactive] private ObservableCollection<MemberRecordDisplay> _membershipRecords = [];
	[Reactive] private string _activePlan = "—";
	[Reactive] private string _expiryDateText = "—";
	/// <summary>
	/// Null when there is no active membership or when the server gave no day count.
	/// </summary>
	[Reactive] private int? _daysLeft;
	[Reactive] private bool _hasActiveMember;

	/// <summary>
	/// 刷新命令
	/// </summary>
	public ReactiveCommand<RxVoid, RxVoid> RefreshCommand { get; }

	/// <summary>
	/// 关闭窗口命令
	/// </summary>
	public ReactiveCommand<RxVoid, RxVoid> CloseCommand { get; }

	/// <summary>
	/// 关闭回调（由 View 设置）
	/// </summary>
	public Action? CloseAction { get; set; }

	public MemberCenterViewModel()
	{
		// Refresh is disabled while loading, which includes the load started by the constructor.
		// Changes are observed on the main thread for the UI.
		var canExecute = this.WhenAnyValue(x => x.IsLoading, loading => !loading)
			.ObserveOn(SchedulerProvider.MainThread)
			.DistinctUntilChanged();

		RefreshCommand = ReactiveCommand.CreateFromTask(LoadDataAsync, canExecute);

		// Reports any exception escaping the command pipeline into ErrorMessage.
		RefreshCommand.ThrownExceptions.Subscribe(ex =>
		{
			Serilog.Log.Error(ex, "会员中心刷新命令执行异常");
			ErrorMessage = $"操作异常：{ex.Message}";
		});

		CloseCommand = ReactiveCommand.Create(() => CloseAction?.Invoke());

		// 页面初始化时自动加载数据
		_ = LoadDataAsync();
	}

	/// <summary>
	/// IsLoading stays true for the whole run and is reset in finally on every path, including the
	/// early returns.
	/// </summary>
	private async Task LoadDataAsync()
	{
		IsLoading = true;
		ErrorMessage = string.Empty;

		try
		{
			var result = await AuthApi.GetWithTokenAsync<MyMembershipDto>(MyMembershipPath);
			if (!result.TransportOk)
			{
				ErrorMessage = result.Message;
				LevelText = "获取失败";
				return;
			}

			// Non-null is guaranteed here because AuthApi sets TransportOk only when Data is
			// present.
			var data = result.Data!;
			// An empty user name counts as failure, and ApplyData is skipped, so previously shown
			// values remain.
			if (string.IsNullOrEmpty(data.UserName))
			{
				ErrorMessage = "用户信息获取失败，请重新登录后再试";
				LevelText = "获取失败";
				return;
			}

			ApplyData(data);
		}
		catch (Exception ex)
		{
			Serilog.Log.Error(ex, "会员中心加载数据异常");
			ErrorMessage = $"加载失败：{ex.Message}";
			LevelText = "获取失败";
		}
		finally
		{
			IsLoading = false;
		}
	}

	/// <summary>
	/// Fills all display properties from one DTO. It finally replaces the record list with new
	/// ToDisplay rows, where a "manual" payment method gets an admin-opened label and a null day
	/// count or payment shows "-".
	/// </summary>
	private void ApplyData(MyMembershipDto data)
	{
		UserName = data.UserName;
		RoleDisplay = $"角色：{string.Join("、", data.Roles.Select(RoleCatalog.RoleNameOf))}";

		// 会员等级（有效会员最高优先级角色）
		var bestLevel = RoleCatalog.LevelPriority.FirstOrDefault(l => data.Roles.Contains(l))
			?? (data.Roles.Contains("admin") ? "admin" : "free_user");
		// The level is the first LevelPriority entry the user holds. If none matches, it is
		// "admin" when held, else "free_user".
		LevelText = RoleCatalog.RoleNameOf(bestLevel);
		LevelColorText = LevelColors.GetValueOrDefault(bestLevel, "#64748B");

		// 到期信息（生效会员）
		var active = data.ActiveMemberships.OrderByDescending(m => m.EndAt).FirstOrDefault();
		// The active membership with the latest EndAt is chosen; with none, every expiry field is
		// reset to its placeholder.
		if (active == null)
		{
			ExpiryText = "暂无生效中的会员";
			ExpiryTip = "如需开通会员，请联系管理员";
			ExpiryTipColor = "#D97706";
			HasActiveMember = false;
			ActivePlan = "—";
			ExpiryDateText = "—";
			DaysLeft = null;
		}
		else
		{
			ActivePlan = active.MembershipType;
			ExpiryDateText = active.EndAt.ToString("yyyy-MM-dd HH:mm");
			DaysLeft = active.DaysLeft;
			HasActiveMember = true;
			ExpiryText = $"{active.MembershipType}：{active.EndAt:yyyy-MM-dd HH:mm} 到期";
			if (active.DaysLeft.HasValue)
			{
				ExpiryText += $"（剩余 {active.DaysLeft} 天）";
				// Tip thresholds: 10 days left gives no tip, 5 gives the amber tip, and 2 (at most
				// 3) gives the red tip.
				if (active.DaysLeft.Value <= 7)
				{
					ExpiryTip = "会员即将到期，请联系管理员续费";
					ExpiryTipColor = active.DaysLeft.Value <= 3 ? "#DC2626" : "#D97706";
				}
				else
				{
					ExpiryTip = string.Empty;
				}
			}
			else
			{
				// A membership with no day count shows no tip.
				ExpiryTip = string.Empty;
			}
		}

		// 会员记录列表（仅展示）
		MembershipRecords = new ObservableCollection<MemberRecordDisplay>(
			data.RecentMemberships.Select(ToDisplay));
	}

	/// <summary>
	/// 将会员记录 DTO 转为 UI 展示对象
	/// </summary>
	private static MemberRecordDisplay ToDisplay(MemberMembershipItemDto item) => new()
	{
		PlanName = item.MembershipType,
		StatusText = RoleCatalog.StatusNameOf(item.Status),
		StartText = item.StartAt.ToString("yyyy-MM-dd"),
		EndText = item.EndAt.ToString("yyyy-MM-dd"),
		DaysLeftText = item.DaysLeft?.ToString() ?? "-",
		PaymentText = item.PaymentMethod == "manual" ? "管理员开通" : (item.PaymentMethod ?? "-")
	};
}
