using System;

// Prints the screen after the first frame, then after each typed command, until the input ends or
// a scene is loaded.
Game game = new Game();
game.Frame();
Console.WriteLine(game.Screen());

string line;
while (!game.Ended && (line = Console.ReadLine()) != null)
{
    Console.WriteLine("> " + line);
    Console.WriteLine(game.Run(line));
}
