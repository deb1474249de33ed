using SqlSugar;
using System;
using System.Collections.Generic;

namespace MainService.Shared.Entities
{
    /// <summary>
    /// 模型训练指标记录，实体类
    /// 用于记录每次模型训练的性能指标，便于跟踪模型演进
    /// 分类模型指标(AUC/F1/Precision/Recall) + 回归模型指标(RMSE/MAE) 同一表存储
    /// </summary>
    public class TrainingMetricsRecord
    {

        /// <summary>
        /// 模型类型（如 lightgbm_ranker/lightgbm_lateral）
        /// </summary>
        public string ModelType { get; set; }

        /// <summary>
        /// 准确率（分类模型准确率 / 排序模型 Top 20% 准确率）
        /// </summary>
        public double Accuracy { get; set; }

        /// <summary>
        /// AUC指标（≥0.65为达标）
        /// </summary>
        public double AUC { get; set; }

        /// <summary>
        /// F1 Score（平衡精准率和召回率，≥0.45为达标）
        /// </summary>
        public double F1Score { get; set; }

        /// <summary>
        /// 精准率
        /// </summary>
        public double Precision { get; set; }

        /// <summary>
        /// 召回率
        /// </summary>
        public double Recall { get; set; }

        /// <summary>
        /// RMSE均方根误差（回归模型指标，越低越好）
        /// </summary>
        public double RMSE { get; set; }

        /// <summary>
        /// MAE平均绝对误差（回归模型指标，越低越好）
        /// </summary>
        public double MAE { get; set; }

        /// <summary>
        /// R2拟合优度（回归模型指标，越接近1越好）
        /// </summary>
        public double R2Score { get; set; }

        /// <summary>
        /// 训练总样本数（全量样本）
        /// </summary>
        public int TotalSamples { get; set; }

        /// <summary>
        /// 训练集样本数
        /// </summary>
        public int TrainSamples { get; set; }

        /// <summary>
        /// 验证集样本数
        /// </summary>
        public int ValidationSamples { get; set; }

        /// <summary>
        /// 测试集样本数
        /// </summary>
        public int TestSamples { get; set; }

        /// <summary>
        /// 正样本占比
        /// </summary>
        public double PositiveRate { get; set; }

        /// <summary>
        /// 训练时间
        /// </summary>
        public DateTime TrainingTime { get; set; }

        /// <summary>
        /// 特征维度
        /// </summary>
        public int FeatureCount { get; set; }

        /// <summary>
        /// 模型文件路径
        /// </summary>
        public string? ModelPath { get; set; }

        /// <summary>
        /// 模型版本号（如 v20260423_v2）
        /// </summary>
        public string? ModelVersion { get; set; }

        /// <summary>
        /// 叶子节点数
        /// </summary>
        public int NumberOfLeaves { get; set; }

        /// <summary>
        /// 学习率
        /// </summary>
        public double LearningRate { get; set; }

        /// <summary>
        /// 实际迭代轮数
        /// </summary>
        public int ActualIterations { get; set; }

        /// <summary>
        /// 特征重要性字典
        /// </summary>
        public Dictionary<string, double>? FeatureImportance { get; set; }

        /// <summary>
        /// IC 均值（Spearman rank correlation，用于评估模型排序质量）
        /// </summary>
        public double IcMean { get; set; }

        /// <summary>
        /// IC 统计天数
        /// </summary>
        public int IcDays { get; set; }
    }
}
