using System;
using System.Linq.Expressions;
using MainService.Shared.Entities;

// 公共模块：全局共享的静态表达式
// 作用：集中管理全项目共用 Expression 表达式
// 使用示例：.Select(SelectExpression.UserStockHistories) 实现数据映射转换
namespace MainService.Shared.Dtos;
// 用户自选股查询四表关联 映射表达式
public class SelectExpression
{
    // 四表关联查询：映射到 UserDynamicStocks 实体
    public static readonly Expression<Func<StockMarket,StockFundamental,StockFactors,StockQuotes, UserDynamicStocks>>
        UserStockHistories = (t1,t2,t3,t4) => new UserDynamicStocks()
        {
            // StockMarket 字段
            SecuCode = t1.SecuCode,
            ScoreRank = 0,             // 得分排名
            Score = 0.00,              // 综合得分
            NameAbbr = t1.NameAbbr,
            Price = t1.Price,
            ChangeRate = t1.ChangeRate,
            VolumeRatio = t1.VolumeRatio,
            TurnoverRate = t1.TurnoverRate,
            Volume = t1.Volume,
            Amount = t1.Amount,
            PredictedTurnoverRate = t1.PredictedTurnoverRate,
            PredictedMainRatio = t1.PredictedMainRatio,
            MainRatio = t1.MainRatio,
            MainInflow = t1.MainInflow,
            DDX = t1.DDX,
            PredictedDDX = t1.PredictedDDX,
            ChangeRate10D = t1.ChangeRate10D,
            PopularityRank = t1.PopularityRank,
            TradeDate = t1.TradeDate,
            
            // StockFundamental 字段
            IndustryCode = t2.IndustryCode2,
            IndustryName = t2.IndustryName2,
            PeDynamic = t2.PeDynamic,
        
            // StockFactors 字段
            TrendMainInflow = t3.TrendMainInflow,
            TrendIndustryChange = t3.TrendIndustryChange,
            AbnormalOccurrencesBuy = t3.AbnormalOccurrencesBuy,
            HslCount = t3.HslCount,
            LargeBuyCount = t3.LargeBuyCount,
            HotBoardCount = t3.HotBoardCount,
            ConceptAvgChangeRate = t3.ConceptAvgChangeRate,
            
            // StockQuotes 字段
            InnerDisk = t4.InnerDisk,
            OuterDisk = t4.OuterDisk,
            InnerOuterRatio = t4.InnerOuterRatio
        };
}
