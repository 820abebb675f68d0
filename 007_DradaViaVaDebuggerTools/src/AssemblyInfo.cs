using System.Runtime.CompilerServices;

// The tests drive the package's settings and rules under Mono.
[assembly: InternalsVisibleTo("Tests")]
