/*
 * Holds one stock's row of per-trading-day plate and stock metrics as an object that UI bindings
 * can follow. Every public property is backed by a private field, and its setter goes through
 * SetProperty, which stores the value and raises PropertyChanged only when the value differs.
 * Numeric figures and their preformatted text twins, such as Amount and AmountDisplay, are
 * separate properties with no code linking them, so whoever fills the object sets both. Two
 * properties carry SqlSugar column attributes that fix their database column names; the others
 * carry no mapping attribute here.
 */
using System;
using SqlSugar;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MainService.Shared.Dtos
{
    /// <summary>
    /// 动态板块指标统一全量表 DTO
    /// </summary>
    public class DynamicPlateDto : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised once per effective change, after the backing field already holds the new value,
        /// so a handler reading the property sees the update. It stays null until something
        /// subscribes, and the null-conditional invoke then skips it.
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Every setter in the class comes through here. [CallerMemberName] makes the compiler pass
        /// the calling property's name, so a call from TradeDate's setter reports "TradeDate". The
        /// null! default is not used when the call comes from a property setter.
        /// </summary>
        protected void SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null!)
        {
            // Static object.Equals compares by value, so assigning a string with the same text
            // raises nothing. A double NaN assigned over NaN also counts as equal, because
            // Double.Equals treats two NaNs as equal. Value types are boxed for this comparison.
            if (!Equals(field, value))
            {
                // The field is assigned before notifying; reversing these two steps would let
                // handlers read the old value.
                field = value;
                // Each change allocates new event args carrying only this property's name, never
                // an empty name meaning all properties.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private DateOnly _tradeDate;
        /// <summary>交易日</summary>
        public DateOnly TradeDate { get => _tradeDate; set => SetProperty(ref _tradeDate, value); }

        /// <summary>
        /// String fields start as string.Empty rather than null. The setter still accepts null, and
        /// assigning it raises a change from the empty text.
        /// </summary>
        private string _industryCode = string.Empty;
        /// <summary>行业/概念代码</summary>
        public string IndustryCode { get => _industryCode; set => SetProperty(ref _industryCode, value); }

        private string _industryName = string.Empty;
        /// <summary>行业/概念名称</summary>
        public string IndustryName { get => _industryName; set => SetProperty(ref _industryName, value); }

        private string _secuCode = string.Empty;
        /// <summary>股票代码 (如 603198)</summary>
        public string SecuCode { get => _secuCode; set => SetProperty(ref _secuCode, value); }

        private string _code = string.Empty;
        /// <summary>股票编号head(4)(如 603)</summary>
        public string Code { get => _code; set => SetProperty(ref _code, value); }

        /// <summary>股票类型名称(如 沪市主板)</summary>
        public string StockTypeName { get => _stockTypeName; set => SetProperty(ref _stockTypeName, value); }

        /// <summary>
        /// The backing field is declared after its property; member order has no effect on
        /// behavior.
        /// </summary>
        private string _stockTypeName = string.Empty;

        private string _nameAbbr = string.Empty;
        /// <summary>股票简称</summary>
        public string NameAbbr { get => _nameAbbr; set => SetProperty(ref _nameAbbr, value); }

        /// <summary>
        /// ScoreRank is stored beside Score and is not recomputed when Score changes.
        /// </summary>
        private double _score;
        /// <summary>个股综合评分</summary>
        public double Score { get => _score; set => SetProperty(ref _score, value); }

        private int _scoreRank;
        /// <summary>评分排名</summary>
        public int ScoreRank { get => _scoreRank; set => SetProperty(ref _scoreRank, value); }

        private double _price;
        /// <summary>最新价格</summary>
        public double Price { get => _price; set => SetProperty(ref _price, value); }

        private double _changeRate;
        /// <summary>涨跌幅 (%)</summary>
        public double ChangeRate { get => _changeRate; set => SetProperty(ref _changeRate, value); }

        private double _changeRateYesterday;
        /// <summary>昨日涨跌幅 (%)</summary>
        public double ChangeRateYesterday { get => _changeRateYesterday; set => SetProperty(ref _changeRateYesterday, value); }

        /// <summary>
        /// SugarColumn pins this property to the change_rate_10d column, so renaming the property
        /// does not move the column it maps to.
        /// </summary>
        private double _changeRate10D;
        /// <summary>近10日涨跌幅</summary>
        [SugarColumn(ColumnName = "change_rate_10d")]
        public double ChangeRate10D { get => _changeRate10D; set => SetProperty(ref _changeRate10D, value); }

        private double _volumeRatio;
        /// <summary>量比</summary>
        public double VolumeRatio { get => _volumeRatio; set => SetProperty(ref _volumeRatio, value); }

        private double _turnoverRate;
        /// <summary>换手率 (%)</summary>
        public double TurnoverRate { get => _turnoverRate; set => SetProperty(ref _turnoverRate, value); }

        private double _predictedTurnoverRate;
        /// <summary>预测换手率</summary>
        public double PredictedTurnoverRate { get => _predictedTurnoverRate; set => SetProperty(ref _predictedTurnoverRate, value); }

        /// <summary>
        /// Volume is kept only as display text such as "18.83万". The class has no numeric volume,
        /// so sorting or arithmetic on it needs parsing elsewhere.
        /// </summary>
        private string _volume = "";
        /// <summary>当前成交量(字符串,如"18.83万")</summary>
        public string Volume { get => _volume; set => SetProperty(ref _volume, value); }

        /// <summary>
        /// Amount and AmountDisplay are independent. Setting Amount raises only its own change and
        /// leaves the text untouched, so both must be assigned together to stay consistent.
        /// </summary>
        private long _amount;
        /// <summary>成交额 (元)</summary>
        public long Amount { get => _amount; set => SetProperty(ref _amount, value); }

        private string _amountDisplay = "";
        /// <summary>成交额展示文本(如"2.20亿",非数值类型以避免UI显示为0)</summary>
        public string AmountDisplay { get => _amountDisplay; set => SetProperty(ref _amountDisplay, value); }

        private int _abnormalOccurrencesBuy;
        /// <summary>盘口异动次数 (买入)</summary>
        public int AbnormalOccurrencesBuy { get => _abnormalOccurrencesBuy; set => SetProperty(ref _abnormalOccurrencesBuy, value); }

        private string _innerDisk = "";
        /// <summary>内盘 (字符串,如"94.15万")</summary>
        public string InnerDisk { get => _innerDisk; set => SetProperty(ref _innerDisk, value); }

        private string _outerDisk = "";
        /// <summary>外盘 (字符串,如"110.37万")</summary>
        public string OuterDisk { get => _outerDisk; set => SetProperty(ref _outerDisk, value); }

        /// <summary>
        /// Stored as given; nothing here derives it from InnerDisk and OuterDisk, which hold text.
        /// </summary>
        private double _innerOuterRatio;
        /// <summary>内外盘比</summary>
        public double InnerOuterRatio { get => _innerOuterRatio; set => SetProperty(ref _innerOuterRatio, value); }

        private double _predictedMainRatio;
        /// <summary>预测主力净流入占比</summary>
        public double PredictedMainRatio { get => _predictedMainRatio; set => SetProperty(ref _predictedMainRatio, value); }

        private double _trendMainInflow;
        /// <summary>主力净流入趋势</summary>
        public double TrendMainInflow { get => _trendMainInflow; set => SetProperty(ref _trendMainInflow, value); }

        private double _trendIndustryChange;
        /// <summary>机构净流入趋势</summary>
        public double TrendIndustryChange { get => _trendIndustryChange; set => SetProperty(ref _trendIndustryChange, value); }

        private double _mainRatio;
        /// <summary>主力资金净流入占比 (%)</summary>
        public double MainRatio { get => _mainRatio; set => SetProperty(ref _mainRatio, value); }

        private long _mainInflow;
        /// <summary>主力资金净流入 (元)</summary>
        public long MainInflow { get => _mainInflow; set => SetProperty(ref _mainInflow, value); }

        /// <summary>
        /// Like AmountDisplay, this text is set independently of MainInflow. Its own comment lists
        /// "--" as a possible value, which the long MainInflow could not hold.
        /// </summary>
        private string _mainInflowDisplay = "";
        /// <summary>主力资金净流入展示文本(如"1.20亿"或"--"),非数值类型以避免UI显示为0</summary>
        public string MainInflowDisplay { get => _mainInflowDisplay; set => SetProperty(ref _mainInflowDisplay, value); }

        private double _ddx;
        /// <summary>大单差值 (DDX)</summary>
        public double DDX { get => _ddx; set => SetProperty(ref _ddx, value); }

        private double _predictedDDX;
        /// <summary>预测 DDX</summary>
        public double PredictedDDX { get => _predictedDDX; set => SetProperty(ref _predictedDDX, value); }

        private double _chipConcentration;
        /// <summary>筹码集中度</summary>
        public double ChipConcentration { get => _chipConcentration; set => SetProperty(ref _chipConcentration, value); }

        private int _historyCount;
        /// <summary>盘中异动或活跃历史次数</summary>
        public int HistoryCount { get => _historyCount; set => SetProperty(ref _historyCount, value); }

        private double _profitableChipRatio;
        /// <summary>获利筹码占比</summary>
        public double ProfitableChipRatio { get => _profitableChipRatio; set => SetProperty(ref _profitableChipRatio, value); }

        private double _peDynamic;
        /// <summary>动态市盈率</summary>
        public double PeDynamic { get => _peDynamic; set => SetProperty(ref _peDynamic, value); }

        private int _hslCount;
        /// <summary>换手率达标个股数量 (板块核心种子指标)</summary>
        public int HslCount { get => _hslCount; set => SetProperty(ref _hslCount, value); }

        private int _largeBuyCount;
        /// <summary>盘口异动-大笔买入次数</summary>
        public int LargeBuyCount { get => _largeBuyCount; set => SetProperty(ref _largeBuyCount, value); }

        private int _popularityRank;
        /// <summary>人气榜排名</summary>
        public int PopularityRank { get => _popularityRank; set => SetProperty(ref _popularityRank, value); }

        private int _hotBoardCount;
        /// <summary>涉及的热门板块数量</summary>
        public int HotBoardCount { get => _hotBoardCount; set => SetProperty(ref _hotBoardCount, value); }

        private double _conceptAvgChangeRate;
        /// <summary>概念平均涨跌幅</summary>
        public double ConceptAvgChangeRate { get => _conceptAvgChangeRate; set => SetProperty(ref _conceptAvgChangeRate, value); }

        private double _mainRatio5d;
        /// <summary>近5日主力净流入占比</summary>
        [SugarColumn(ColumnName = "main_ratio_5d")]
        public double MainRatio5d { get => _mainRatio5d; set => SetProperty(ref _mainRatio5d, value); }

        /// <summary>
        /// Unlike MainRatio5d, Ddx5d has no column attribute, so its column name is left to
        /// whatever mapping SqlSugar is configured with.
        /// </summary>
        private double _ddx5d;
        /// <summary>近5日大单差值</summary>
        public double Ddx5d { get => _ddx5d; set => SetProperty(ref _ddx5d, value); }

        private double _netMargin;
        /// <summary>销售毛利率(最新)</summary>
        public double NetMargin { get => _netMargin; set => SetProperty(ref _netMargin, value); }

        private double _netProfit;
        /// <summary>净利润(最新)</summary>
        public double NetProfit { get => _netProfit; set => SetProperty(ref _netProfit, value); }
    }
}
