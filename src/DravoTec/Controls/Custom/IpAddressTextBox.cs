/*
 * Keeps a text box and a two-way IPAddress styled property in step. Typed text that parses updates
 * the property. Text that doesn't parse adds the "error" style class and leaves the property
 * unchanged. Property changes are written back as text, and _isUpdatingFromProperty mutes the text
 * handler during that write so it doesn't loop back. Empty text and IPAddress.None (or null) stand
 * for each other.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using System.Net;

namespace DravoTec.Controls.Custom;

public class IpAddressTextBox : UserControl
{
    private readonly TextBox _textBox;
    public IPAddress? IpAddress
    {
        get => GetValue(IpAddressProperty);
        set => SetValue(IpAddressProperty, value);
    }
    
    public static readonly StyledProperty<IPAddress?> IpAddressProperty =
        AvaloniaProperty.Register<IpAddressTextBox, IPAddress?>(
            nameof(IpAddress), 
            defaultBindingMode: Avalonia.Data.BindingMode.TwoWay);
    
    /// <summary>
    /// Set only around the programmatic text write in OnIpAddressChanged.
    /// </summary>
    private bool _isUpdatingFromProperty;

    public IpAddressTextBox()
    {
        // 15 characters fit the longest dotted-quad form, 255.255.255.255.
        _textBox = new TextBox()
        {
            Watermark = "0.0.0.0",
            MaxLength = 15,
        };

        _textBox.GetObservable(TextBox.TextProperty)
                .Subscribe(OnTextChanged);
        
        this.GetObservable(IpAddressProperty)
            .Subscribe(OnIpAddressChanged);

        Content = _textBox;
    }
    
    private void OnIpAddressChanged(IPAddress? ipAddress)
    {
        if (_isUpdatingFromProperty) 
            return;
        
        if (ipAddress is null || ipAddress.Equals(IPAddress.None))
        {
            _textBox.Text = string.Empty;
            return;
        }

        string ipString = ipAddress.ToString();
        // Skipping text that already reads as this address (the same string, or a short form being
        // typed) keeps that text, caret and selection as they are.
        if (IPAddress.TryParse(_textBox.Text, out IPAddress? shownAddress) && shownAddress.Equals(ipAddress)) 
            return;

        _isUpdatingFromProperty = true;
        _textBox.Text = ipString;
        _isUpdatingFromProperty = false;
    }
    
    private void OnTextChanged(string? text)
    {
        if (_isUpdatingFromProperty) 
            return;
        
        if (string.IsNullOrEmpty(text))
        {
            // Cleared text becomes IPAddress.None, which OnIpAddressChanged renders back as empty
            // text.
            IpAddress = IPAddress.None;
            return;
        }

        if (IPAddress.TryParse(text, out IPAddress? ipAddress))
        {
            IpAddress = ipAddress;
            _textBox.Classes.Remove("error");
        }
        else
        {
            _textBox.Classes.Add("error");
        }
    }
}
