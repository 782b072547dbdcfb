/*
 * Offers a list of strings, in the given order, as a property row's drop-down values; when
 * exclusive is true, the row accepts only those values.
 */
using System.ComponentModel;

namespace ChartManager;

/// <summary>带选项域字段的下拉：标准值就是选项域（按原顺序），独占时只能从中选择。</summary>
internal sealed class DomainConverter(IReadOnlyList<string> domain, bool exclusive) : StringConverter
{
    public override bool GetStandardValuesSupported(ITypeDescriptorContext? context) => true;
    public override bool GetStandardValuesExclusive(ITypeDescriptorContext? context) => exclusive;
    public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext? context) => new(domain.ToArray());
}
