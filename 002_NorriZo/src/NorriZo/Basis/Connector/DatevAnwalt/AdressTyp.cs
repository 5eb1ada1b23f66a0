namespace NorriZo.Basis.Connector.DatevAnwalt
{
    /// <summary>
    /// Kind of address of a party.
    /// </summary>
    public enum AdressTyp
    {
        Herr,
        Frau,
        Firma
    }
}
