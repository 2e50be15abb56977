Je quitte la Syrie. Je pars pour l'Europe.
Majd = C'est dangereux, Nour.
Je sais. Mais rester l'est encore plus.
Majd = Alors écris-moi tous les jours.
Promis.
-> END
