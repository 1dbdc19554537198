using System;
using System.IO;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace ALLATO.Framework.BitmapEffects.Shaders;

/// <summary>
/// Black and white the input but keep the color in some places not all.
/// </summary>
public class BwShader : ShaderEffect
{
	/// <summary>
	/// Sampler register 0 is the shader's input texture.
	/// </summary>
	public static readonly DependencyProperty InputProperty = RegisterPixelShaderSamplerProperty("Input", typeof(BwShader), 0);
	/// <summary>
	/// The compiled shader file is loaded from the application's startup folder and is shared by
	/// all instances.
	/// </summary>
	private static PixelShader s_pixelShader = new() { UriSource = new Uri(Path.Combine(System.Windows.Forms.Application.StartupPath, "bwshader.ps"), UriKind.RelativeOrAbsolute) };

	public System.Windows.Media.Brush Input
	{
		get => (System.Windows.Media.Brush)GetValue(InputProperty);
		set => SetValue(InputProperty, value);
	}

	public BwShader()
	{
		PixelShader = s_pixelShader;
		// Pushes the current Input to the shader once at construction.
		UpdateShaderValue(InputProperty);
	}
}
