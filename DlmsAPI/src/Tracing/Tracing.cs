namespace DlmsAPI.Tracing
{
    // The APDU files import this namespace; it holds no types yet.
}
