namespace DorleVan.Builder.Services.ColumnReinforcement
{
    /// <summary>
    /// ขนาดเหล็กเสริม: รหัส ชื่อแสดง และเส้นผ่านศูนย์กลาง (มม.)
    /// </summary>
    public sealed record BarSizeDefinition(string BarId, string DisplayName, double DiameterMm);
}
