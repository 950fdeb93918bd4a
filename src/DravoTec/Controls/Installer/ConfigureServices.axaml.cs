/*
 * Checks a typed license key against a fixed pattern on each key release and toggles an "error"
 * style class; the button click marks the bound installer model busy and awaits its service
 * configuration with the model's stored key.
 */
using System;
using System.Text.RegularExpressions;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Input;
using DravoTec.DataSource.Model.Installer;

namespace DravoTec.Controls.Installer;

public partial class ConfigureServices : UserControl
{
    public ConfigureServices()
    {
        InitializeComponent();
    }

    private void LicenseKey_KeyUp(object? sender, KeyEventArgs e)
    {
        if (sender is not TextBox textBox) return;
        // Upper-casing and trimming first means lowercase input or stray spaces still pass.
        string value = (textBox.Text ?? "").ToUpperInvariant().Trim();
        if (isLicenseKeyInValidFormat(value))
        {
            textBox.Classes.Remove("error");
        }
        else
        {
            textBox.Classes.Add("error");
        }
    }

    private async void ConfigureServices_OnClick(object? sender, RoutedEventArgs e)
    {
        if (sender is not Button { DataContext: ServiceInstallerModel viewModel }) return;
        viewModel.IsInProgress = true;
        await viewModel.ConfigureServices(viewModel.LicenseKey);
    }

    private bool isLicenseKeyInValidFormat(string input)
    {
        return !string.IsNullOrWhiteSpace(input) && licenseKeyRegex().IsMatch(input);
    }

    /// <summary>
    /// Four hyphen-joined groups of five letters or digits, e.g. ABCDE-12345-FGHIJ-67890.
    /// </summary>
    [GeneratedRegex("^[A-Z0-9]{5}-[A-Z0-9]{5}-[A-Z0-9]{5}-[A-Z0-9]{5}$")]
    private static partial Regex licenseKeyRegex();
}
