/*
 * Lists three tab choices as enum members with default values zero to two.
 */
namespace ODKv2API.TeamSpeak
{
    public enum TabBehavior {
        newTab, currentTab, newIfCurrentConnectedTab
    }
}
