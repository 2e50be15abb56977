Lascio la Siria. Vado in Europa.
Majd = È pericoloso, Nour.
Lo so. Ma restare lo è ancora di più.
Majd = Allora scrivimi ogni giorno.
Promesso.
-> END
