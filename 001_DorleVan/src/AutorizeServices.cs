namespace DorleVan.AutorizeServices
{
    // The namespace of the login service's reference, imported by the login window (Autorize).
    // Its contract, IService, is declared in DorleVan and reached through ChannelFactory there;
    // the window needs nothing else from this namespace.
}
