¡Hola, Majd! Soy Nour, la del café de anoche.
Majd = ¡Nour! Qué alegría. ¿Qué tal?
[wait 1s]
Bien. Quería despedirme de ti.
Majd = ¿Despedirte? ¿Adónde vas?
-> END
