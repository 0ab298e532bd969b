using System;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// List of destinations parsed from a semicolon-separated string. Each entry has the form
/// "address[:ton[:npi]]".
/// </summary>
sealed class DestinationList : List<string>
{
    public DestinationList([System.Runtime.InteropServices.DefaultParameterValue("")] string destinations)
    {
        ParseDestinations(destinations);
    }

    public void ParseDestinations(string destinations)
    {
        Clear();
        // Blank input leaves the list empty.
        if (ConversionHelpers.TrimText(destinations) != "")
        {
            string[] parts; int i;
            parts = destinations.Split(';');
            for (i = 0; i <= (parts.GetUpperBound(0)); i += 1)
            {
                // Empty entries are skipped and entries are stored trimmed, so " a ;;b;" gives
                // ["a", "b"].
                if (ConversionHelpers.TrimText(parts[i]) != "")
                    Add(ConversionHelpers.TrimText(parts[i]));
            }
            // The limit is checked after parsing, so when this throws the list still holds the
            // parsed entries.
            if (Count > 255)
                throw new DestinationException("Bad Destinations syntax");
        }
    }

    public string Serialize()
    {
        var result = new StringBuilder("");

        foreach (string destination in this)
        {
            result.Append(destination + ";");
        }

        // An empty list gives "".
        return result.ToString().TrimEnd(';');
    }

    /// <summary>
    /// Example: "123:1:2" gives address "123", ton 1, npi 2. A missing or non-numeric ton or npi
    /// stays -1, fields after the third are ignored, and an empty address throws.
    /// </summary>
    public void ParseDestination(string destination, ref string address, ref int ton, ref int npi)
    {
        var parts = destination.Split(':');
        address = "";
        ton = -1;
        npi = -1;

        for (int i = 0; i <= (parts.GetUpperBound(0)); i++)
        {
            switch (i)
            {
                case 0:
                    address = ConversionHelpers.TrimText(parts[i]);
                    break;
                case 1:
                    ton = ConversionHelpers.ParseIntOrDefault(ConversionHelpers.TrimText(parts[i]), -1);
                    break;
                case 2:
                    npi = ConversionHelpers.ParseIntOrDefault(ConversionHelpers.TrimText(parts[i]), -1);
                    break;
            }
        }
        if (address == "")
            throw new DestinationException("Bad Destinations syntax");
    }
}
