using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

// Les informations générales relatives à un assemblage dépendent de
// l'ensemble d'attributs suivant. Changez les valeurs de ces attributs pour modifier les informations
// associées à un assemblage.
[assembly: AssemblyTitle("Codriver")]
[assembly: AssemblyDescription("Codriver")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("")]
[assembly: AssemblyProduct("Codriver")]
[assembly: AssemblyCopyright("Copyright ©  2015")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]

// L'affectation de la valeur false à ComVisible rend les types invisibles dans cet assemblage
// aux composants COM.  Si vous devez accéder à un type dans cet assemblage à partir de
// COM, affectez la valeur true à l'attribut ComVisible sur ce type.
[assembly: ComVisible(false)]

// Le GUID suivant correspond à l'ID de la typelib si ce projet est exposé à COM
[assembly: Guid("e0b4979a-2a60-429b-9ac8-98d86c4aa4ca")]

// Les informations de version pour un assemblage se composent des quatre valeurs suivantes :
//
//      Version principale
//      Version mineure 
//      Numéro de build
//      Révision
//
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.2.1.0")]
