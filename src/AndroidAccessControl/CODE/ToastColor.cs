/*
 * Two toast colours, Green and Red, with fixed values 0 and 1.
 */
namespace AndroidAccessControl.CODE
{
    public enum ToastColor
    {
        Green = 0,
        Red = 1
    }
}
