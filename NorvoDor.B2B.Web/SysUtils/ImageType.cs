/*
 * Numeric image categories: a head image is 1, any other image is 2.
 */
using ThoughtWorks.QRCode.Codec;

namespace NorvoDor.B2B.Web.SysUtils
{
    public enum ImageType 
    { 
        HeadImg = 1, 
        OtherImg = 2 
    }
}
