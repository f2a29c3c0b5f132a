/*
 * Declares the two layout options, Main_Collapsed and ProgressBar_Collapsed.
 */
namespace WandCommonView
{
    public enum LayoutOptions
     {
         /// <summary>
         /// As the first member it has value 0, so default(LayoutOptions) is Main_Collapsed.
         /// </summary>
         Main_Collapsed,
         ProgressBar_Collapsed
     }
}
