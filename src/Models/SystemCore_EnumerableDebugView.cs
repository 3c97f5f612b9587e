using Model;
using System.Linq;

namespace System.Linq
{
    /// <summary>
    /// Declared inside System.Linq, so any file in this assembly importing that namespace sees it.
    /// </summary>
    internal class SystemCore_EnumerableDebugView<T>
    {
        /// <summary>  
        /// Initializes a new instance of the <see cref="SystemCore_EnumerableDebugView{T}"/> class.  
        /// </summary>  
        /// <param name="item">The grouping.</param>  
        public SystemCore_EnumerableDebugView(IGrouping<int?, Model.News> item)
        {
            this.item = item;
        }

        /// <summary>
        /// The key is nullable, so a grouping may have a null key.
        /// </summary>
        private IGrouping<int?, Model.News> item;

        /// <summary>  
        /// Gets the items.  
        /// </summary>  
        /// <value>  
        /// The items.  
        /// </value>  
        public object Items { get; internal set; }
    }
}
