// 手写的资源类，取代 Visual Studio 生成的 Resources.Designer.cs。
// deficon.png 原图缺失，这里是一张空白（透明）的占位图。
namespace PelsaVia.Properties
{
    internal class Resources
    {
        /// <summary>
        /// 默认的应用图标
        /// </summary>
        internal static System.Drawing.Bitmap deficon
        {
            get
            {
                // 流不关闭：位图在其生命周期内都要读它（内嵌资源的流不占文件）
                return new System.Drawing.Bitmap(typeof(Resources).Assembly.GetManifestResourceStream("PelsaVia.Properties.deficon.png"));
            }
        }
    }
}
