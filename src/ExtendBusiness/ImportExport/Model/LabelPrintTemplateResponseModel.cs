using System;
using System.Collections.Generic;

namespace GALREVAN.SLibrary.ExtendBusiness.ImportExport.Model
{
    /// <summary>
    /// A stored label print template as returned to clients, with the same layout fields as the
    /// request plus identity and audit dates.
    /// </summary>
    public class LabelPrintTemplateResponseModel
    {
        public Guid Id { get; set; }
        public Guid ApplicationId { get; set; }

        /// <summary>Tên hiển thị của mẫu phiếu in</summary>
        public string Name { get; set; } = string.Empty;

        /// <summary>Nhãn phân loại loại phôi giấy in tem cho người dùng quản lý (variant_tsc, variant_a4, custom). Không dùng làm mã kỹ thuật render.</summary>
        public string TemplateType { get; set; } = "variant_tsc";

        /// <summary>Số phiếu in trên một hàng ngang (1, 2, 3, 4)</summary>
        public int LabelsPerRow { get; set; } = 2;

        /// <summary>Chiều rộng phôi in toàn bộ (mm)</summary>
        public decimal PageWidthMm { get; set; } = 104m;

        /// <summary>Chiều cao phôi in toàn bộ (mm)</summary>
        public decimal PageHeightMm { get; set; } = 30m;

        /// <summary>Khoảng cách trắng lề giữa mỗi ô in ngang (mm)</summary>
        public decimal GapMm { get; set; } = 12m;

        /// <summary>Chiều rộng khu vực vẽ mã vạch (mm)</summary>
        public decimal BarcodeWidthMm { get; set; } = 42m;

        /// <summary>Chiều cao khu vực vẽ mã vạch (mm)</summary>
        public decimal BarcodeHeightMm { get; set; } = 18m;

        /// <summary>Cấu hình các thông tin biên mục</summary>
        public List<LabelPrintFieldConfig> Fields { get; set; } = new();

        /// <summary>Có in viền bao quanh mỗi nhãn không.</summary>
        public bool ShowBorder { get; set; }

        /// <summary>Độ dày nét viền bao (mm).</summary>
        public decimal BorderWidthMm { get; set; } = 0.5m;

        /// <summary>Màu viền bao.</summary>
        public string BorderColor { get; set; } = "#ff0000";

        /// <summary>Kiểu dáng viền ('solid', 'dash', 'dot', 'double')</summary>
        public string BorderStyle { get; set; } = "solid";

        /// <summary>Khoảng cách viền hở so với mép nhãn (mm)</summary>
        public decimal BorderInsetMm { get; set; } = 0.5m;

        /// <summary>Bán kính bo tròn góc viền (mm).</summary>
        public decimal BorderRadiusMm { get; set; } = 0m;

        /// <summary>Có in đường gạch ngăn ranh giới trên mỗi nhãn tại tọa độ Y cụ thể.</summary>
        public bool ShowSeparatorLine { get; set; }

        /// <summary>Vị trí trục tung (Y) đường gạch ngăn (mm).</summary>
        public decimal SeparatorLineYMm { get; set; } = 6.5m;

        /// <summary>Kiểu gạch ngầm chia hàng ('solid', 'dash', 'dot')</summary>
        public string SeparatorLineStyle { get; set; } = "dashed";

        /// <summary>Chiều dày sợi dây gạch ngang phân tách (mm).</summary>
        public decimal SeparatorLineWidthMm { get; set; } = 0.4m;

        /// <summary>Màu sợi dây gạch ngang phân tách.</summary>
        public string SeparatorLineColor { get; set; } = "#000000";

        /// <summary>Khoảng cách lùi lề biên 2 bên của vạch ngăn (mm).</summary>
        public decimal SeparatorLineInsetMm { get; set; } = 1.5m;

        /// <summary>Đánh dấu là mẫu mặc định</summary>
        public bool IsDefault { get; set; }

        /// <summary>Lề cách mép trên (offsetY) của vùng hiển thị nội dung in (mm)</summary>
        public decimal OffsetYMm { get; set; } = 0m;

        /// <summary>
        /// Mirrors the request Status, defaulting to 1.
        /// </summary>
        public int Status { get; set; } = 1;
        public DateTime CreatedOnDate { get; set; }
        /// <summary>
        /// Null until the template has been updated at least once.
        /// </summary>
        public DateTime? UpdatedOnDate { get; set; }
    }
}
