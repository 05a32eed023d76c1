/*
 * Lists icon kinds; Default is value zero, so an unset field reads as Default.
 */
namespace Telbevex.Base.ViewModels.LinkedData;

public enum DadIconKind {
	Default,
	FolderRed,
	FolderGold,
	FolderGreen,
	FolderBlue,
	Cable,
	Tagged,
	TreeBlack,
	TreeBlue,
	Attribute,
	Filter
}
