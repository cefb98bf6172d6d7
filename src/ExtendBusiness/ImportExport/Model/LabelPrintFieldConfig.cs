namespace GALREVAN.SLibrary.ExtendBusiness.ImportExport.Model
{
    public class LabelPrintFieldConfig
    {
        /// <summary>Khóa định danh trường: barcode, tenDauSach, tacGiaMDT, tacGiaKhac, linhVuc, coGiaXuat, taiBan, maVV, isbn, trachNhiem, soXuatBan, dongChuDe, ngonNgu</summary>
        public string FieldKey { get; set; } = string.Empty;

        /// <summary>Nhãn hiển thị trên phiếu in (tiếng Việt)</summary>
        public string Label { get; set; } = string.Empty;

        /// <summary>Có hiển thị trên phiếu in không</summary>
        public bool IsVisible { get; set; } = true;

        public bool IsBold { get; set; }
        public bool IsItalic { get; set; }

        /// <summary>Font chữ (Arial, Tahoma, Times New Roman, Verdana, Courier New)</summary>
        public string FontName { get; set; } = "Arial";

        /// <summary>Cỡ chữ (pt, mặc định 10)</summary>
        public decimal FontSize { get; set; } = 10;

        /// <summary>Căn chỉnh trong khu vực in ("left" | "center" | "right")</summary>
        public string TextAlign { get; set; } = "center";

        /// <summary>
        /// Position of the field inside the label; the unit is not fixed here.
        /// </summary>
        public decimal CoordinateX { get; set; }
        public decimal CoordinateY { get; set; }

        /// <summary>Chiều rộng tùy chỉnh (mm). null = đi theo chiều rộng phiếu</summary>
        public decimal? WidthMm { get; set; }

        /// <summary>Chiều cao tùy chỉnh (mm). null = đi theo chiều cao phiếu</summary>
        public decimal? HeightMm { get; set; }

        /// <summary>
        /// Tiền tố kèm giá trị khi in (ví dụ: "ISBN:"). Chỉ áp dụng cho fields, không áp dụng cho barcode.
        /// </summary>
        public string? Prefix { get; set; }

        /// <summary>
        /// Hậu tố kèm giá trị khi in (ví dụ: " trang"). Chỉ áp dụng cho fields, không áp dụng cho barcode.
        /// </summary>
        public string? Suffix { get; set; }

        /// <summary>Thứ tự hiển thị (0-based, thấp hơn = hiển thị trước)</summary>
        public int Order { get; set; }
    }
}
