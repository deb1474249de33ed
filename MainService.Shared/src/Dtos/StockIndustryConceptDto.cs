/*
 * Maps rows of the stock_industry_and_concept_view view through SqlSugar.
 */
using SqlSugar;

namespace MainService.Shared.Dtos;

[SugarTable("stock_industry_and_concept_view")]
public class StockIndustryConceptDto
{
    public string SecuCode { get; set; } = "";
    public double ChangeRate { get; set; }
    public string IndustryCode { get; set; } = "";
    public string IndustryName { get; set; } = "";
    public double MainRatio { get; set; }
    /// <summary>
    /// MainInflow is a string here, unlike the numeric MainInflow elsewhere.
    /// </summary>
    public string MainInflow { get; set; } = "";
}
