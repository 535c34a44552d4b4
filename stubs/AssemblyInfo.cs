// Engine stand-in: lets the tests name objects by the numbers that the player's dump prints.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("DigitalColoring.Tests")]
