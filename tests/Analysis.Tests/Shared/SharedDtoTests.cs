/*
 * Runs the shared UserStockHistories projection in memory on one row from each of four tables and
 * checks where each field lands. It also checks that DynamicPlateDto raises PropertyChanged only
 * when a value really changes.
 */
using System.ComponentModel;
using MainService.Shared.Dtos;
using MainService.Shared.Entities;

namespace Analysis.Tests.Shared;

public class SharedDtoTests
{
    [Fact]
    public void UserStockHistories_maps_one_row_of_each_table()
    {
        // Compiling the expression tree gives a plain delegate, so the projection runs without a
        // database.
        var map = SelectExpression.UserStockHistories.Compile();
        var day = new DateOnly(2026, 12, 14);

        var row = map(
            new StockMarket { SecuCode = "SH600000", NameAbbr = "浦发银行", Price = 1025, Volume = 123456789L, DDX = 1.5, TradeDate = day },
            new StockFundamental { IndustryCode2 = "BK0475", IndustryName2 = "银行", PeDynamic = 5.2 },
            new StockFactors { HslCount = 7, ConceptAvgChangeRate = 2.25 },
            new StockQuotes { InnerDisk = 941500, OuterDisk = 1103700, InnerOuterRatio = 0.85 });

        Assert.Equal(("SH600000", "浦发银行", 1025, 123456789L, 1.5, day),
            (row.SecuCode, row.NameAbbr, row.Price, row.Volume, row.DDX, row.TradeDate));
        // IndustryCode2 and IndustryName2 land in IndustryCode and IndustryName.
        Assert.Equal(("BK0475", "银行", 5.2), (row.IndustryCode, row.IndustryName, row.PeDynamic));
        Assert.Equal((7, 2.25), (row.HslCount, row.ConceptAvgChangeRate));
        Assert.Equal((941500L, 1103700L, 0.85), (row.InnerDisk, row.OuterDisk, row.InnerOuterRatio));
        // No table supplies ScoreRank or Score, so they stay at 0.
        Assert.Equal((0, 0.0), (row.ScoreRank, row.Score));
    }

    [Fact]
    public void DynamicPlateDto_raises_once_per_real_change_and_none_for_an_equal_value()
    {
        var dto = new DynamicPlateDto();
        var raised = new List<string?>();
        dto.PropertyChanged += (_, e) => raised.Add(e.PropertyName);

        dto.NameAbbr = "浦发银行";
        // Setting an equal string raises nothing.
        dto.NameAbbr = "浦发" + "银行";
        dto.Price = 10.25;
        dto.Price = 10.25;
        dto.ChangeRate = double.NaN;
        // The second NaN raises nothing, so the change check treats NaN as equal to NaN, which ==
        // on doubles would not.
        dto.ChangeRate = double.NaN;

        Assert.Equal(new[] { nameof(DynamicPlateDto.NameAbbr), nameof(DynamicPlateDto.Price), nameof(DynamicPlateDto.ChangeRate) }, raised);
        Assert.Equal(10.25, dto.Price);
    }
}
