Salut Majd ! C'est Nour, du café d'hier soir.
Majd = Nour ! Ça me fait plaisir. Ça va ?
[wait 1s]
Ça va. Je voulais te dire au revoir.
Majd = Au revoir ? Tu pars où ?
-> END
