namespace SoDQuickRest;

public partial class Keeper
{
    void DangerCheck() { }
}
