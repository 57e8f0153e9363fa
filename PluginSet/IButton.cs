using System.Windows.Controls;
using MatrixView;
namespace PluginSet
{
    /// <summary>
    /// Host contract for a plugin: the button that triggers it, two operand matrix viewers and the
    /// viewer that shows the result.
    /// </summary>
    public interface IButton
    {
        /// <summary>
        /// 插件按钮（Button）
        /// </summary>
        Button button { get; set; }
        /// <summary>
        /// 被操作矩阵分量1（Viewer）
        /// </summary>
        Viewer ope1 { get; set; }
        /// <summary>
        /// 被操作矩阵分量2（Viewer）
        /// </summary>
        Viewer ope2 { get; set; }
        /// <summary>
        /// 结果矩阵（Viewer）
        /// </summary>
        Viewer rslt { get; set; }
    }
}
